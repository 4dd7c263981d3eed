/*
 * Writes the Outlook version, the profile name, the default store, each account with its delivery
 * store, and each message store to the log. Every COM object it obtains is released in a finally
 * block: the per-item objects inside each loop iteration, and the collections and the namespace at
 * the end. Nested try blocks keep a failure on one item from stopping the rest of the log.
 */
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrivoRia
{
    public partial class AddinModule
    {
        /// <summary>
        /// Writes the Outlook profile, its accounts and its message stores to the log, so the log
        /// files sent to support describe the user's Outlook set-up. Each account and store is
        /// read on its own, so one that cannot be read does not hide the others.
        /// </summary>
        void LogOutlookConfigurationDetails()
        {
            using (Log.InfoCall())
            {
                // These are declared outside the try so that the outer finally can release
                // whatever was obtained before a failure.
                Outlook._NameSpace ns = null;
                Outlook.Accounts accounts = null;
                Outlook._Stores stores = null;
                Outlook._Store defaultStore = null;

                try
                {
                    Log.InfoFormat("Outlook version: {0}", OutlookApp.Version);
                    Log.InfoFormat("Outlook profile: {0}", OutlookProfileName);

                    ns = OutlookApp.GetNamespace("MAPI");

                    // The default store has its own try, so a failure there still lets the
                    // accounts and stores be logged.
                    try
                    {
                        defaultStore = ns.DefaultStore;
                        Log.InfoFormat("Default store: {0}", defaultStore.DisplayName);
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }

                    accounts = ns.Accounts;
                    Log.InfoFormat("{0} accounts", accounts.Count);
                    // Outlook COM collections are 1-based, so the index runs from 1 to Count
                    // inclusive.
                    for (int cnt = 1; cnt <= accounts.Count; cnt++)
                    {
                        Outlook._Account account = null;
                        Outlook._Store deliveryStore = null;
                        try
                        {
                            account = accounts[cnt];
                            // The delivery store is read in its own try. When it fails, the
                            // account line is still written, with DeliveryStore left empty through
                            // the null-conditional.
                            try
                            {
                                deliveryStore = account.DeliveryStore;
                            }
                            catch (System.Exception ex)
                            {
                                Log.Error(ex);
                            }

                            Log.InfoFormat(" - {0} <{1}> AccountType={2} UserName={3} DeliveryStore={4}",
                                account.DisplayName, account.SmtpAddress, account.AccountType, account.UserName,
                                deliveryStore?.DisplayName);
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }
                        finally
                        {
                            // Objects are released in each iteration rather than after the loop,
                            // so at most one account and one store are held at a time.
                            if (deliveryStore != null)
                            {
                                Marshal.ReleaseComObject(deliveryStore);
                            }

                            if (account != null)
                            {
                                Marshal.ReleaseComObject(account);
                            }
                        }
                    }

                    stores = ns.Stores;
                    Log.InfoFormat("{0} message stores", stores.Count);
                    // This loop is also 1-based, and its own try/finally keeps one unreadable
                    // store from hiding the others.
                    for (int cnt = 1; cnt <= stores.Count; cnt++)
                    {
                        Outlook._Store store = null;
                        try
                        {
                            store = stores[cnt];
                            Log.InfoFormat(" - {0} ({1}) IsCachedExchange={2} IsDataFileStore={3}",
                                store.DisplayName, store.ExchangeStoreType, store.IsCachedExchange, store.IsDataFileStore);
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }
                        finally
                        {
                            if (store != null)
                            {
                                Marshal.ReleaseComObject(store);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    // Objects are released in reverse order of acquisition, and the namespace they
                    // came from is released last.
                    if (stores != null)
                    {
                        Marshal.ReleaseComObject(stores);
                    }

                    if (accounts != null)
                    {
                        Marshal.ReleaseComObject(accounts);
                    }

                    if (defaultStore != null)
                    {
                        Marshal.ReleaseComObject(defaultStore);
                    }

                    if (ns != null)
                    {
                        Marshal.ReleaseComObject(ns);
                    }
                }
            }
        }
    }
}
