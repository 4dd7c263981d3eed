/*
 * Outlook ribbon callbacks, COM registration hooks and a registry of wrappers around Outlook
 * explorer and inspector windows, all in one part of the add-in module. Ribbon PropertyChanging
 * handlers rewrite the Enabled or Visible value Office proposes, using shared module state such as
 * AccountStatus, IsICUser, Settings and DesktopMailMergeManager. Click handlers hand off to the
 * preferences, about, intro and mail merge routines. Wrappers live in wrappedExplorers and
 * wrappedInspectors keyed by Guid: the Add methods create and register them, and the Get methods
 * find them by comparing COM objects with Equals and then release their own lookup references.
 * Setup helpers adjust the Trusted Sites zone, an Outlook mail option and the browser emulation
 * value in the registry, while email session keys flow through newEmailSessionKeys, filled by a
 * file-based request and drained oldest first.
 */
using System;
using System.Threading;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using PrivoRia.Objects;
using PrivoRia.Interfaces;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using AddinExpress.MSO;
using TracerX;
using system_diagnostics = System.Diagnostics;
using PrivoRia.Forms;
using TorneLin;
using DevExpress.Utils;
using PrivoRia.Properties;
using System.Runtime.ExceptionServices;

namespace PrivoRia
{
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Rewrites the ribbon XML for the compose, read and explorer ribbons through
        /// ReplaceGetVisibleWithVisible, passing the tab that matches each ribbon; any other ribbon
        /// id leaves e.Xml as Office supplied it. Each id check sits in its own try block, so an
        /// exception while rewriting is logged and the later checks still run. Those later checks
        /// cannot match the same id. The return after each match stops further checks.
        /// </summary>
        private void AddinModule_OnRibbonBeforeLoad(object sender, ADXRibbonBeforeLoadEventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (e.RibbonId == "Microsoft.Outlook.Mail.Compose")
                    {
                        e.Xml = ReplaceGetVisibleWithVisible(e.Xml, adxRibbonTabInspectorCompose, true);
                        Log.Verbose($"Ribbon refreshed for {e.RibbonId}...");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                try
                {
                    if (e.RibbonId == "Microsoft.Outlook.Mail.Read")
                    {
                        e.Xml = ReplaceGetVisibleWithVisible(e.Xml, adxRibbonTabInspectorRead, true);
                        Log.Verbose($"Ribbon refreshed for {e.RibbonId}...");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                try
                {
                    if (e.RibbonId == "Microsoft.Outlook.Explorer")
                    {
                        e.Xml = ReplaceGetVisibleWithVisible(e.Xml, adxRibbonTabExplorer, true);
                        Log.Verbose($"Ribbon refreshed for {e.RibbonId}...");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private void adxRBExplorerAbout_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ShowAbout();
        }

        private void adxRBExplorerAbout_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Caption)
            {
                this.adxRBExplorerAbout.Caption = "Version: " + GetAddinVersion();
                this.adxRBExplorerAbout.Invalidate();
            }
        }

        /// <summary>
        /// Only a proposed true is vetoed, so IC users never get this button enabled, while a
        /// proposed false passes through. A non-boolean e.Value makes the cast throw; the exception
        /// is logged and the value stays as proposed.
        /// </summary>
        private void adxRBExplorerDashboard_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
            {
                try
                {
                    if ((bool)e.Value)
                    {
                        if (IsICUser)
                        {
                            e.Value = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// The desktop mail merge needs both a manager and its MailMergeFolder. When either is
        /// missing, the click disables the command bar mail merge button and this ribbon button,
        /// and nothing is launched. Otherwise the merge starts with version 2, where the plain
        /// desktop buttons use the default 0.
        /// </summary>
        private void adxRBExplorerIC_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (DesktopMailMergeManager == null || DesktopMailMergeManager.MailMergeFolder == null)
            {
                adxCommandBarButtonMailMerge.Enabled = false;
                this.adxRBExplorerIC.Enabled = false;
                return;
            }
            LaunchDesktopMailMerge(2);
        }

        private void adxRBExplorerIC_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
            {
                try
                {
                    // The enabled value is vetoed only when Office is about to enable the button.
                    // Non-IC users always see this button disabled.
                    if ((bool)e.Value)
                    {
                        if (!IsICUser)
                        {
                            e.Value = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Same veto rule as the dashboard button: a proposed true becomes false for IC users, and
        /// cast failures are logged with the value left as proposed.
        /// </summary>
        private void adxRBExplorerHideSidebar_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
            {
                try
                {
                    if ((bool)e.Value)
                    {
                        if (IsICUser)
                        {
                            e.Value = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private void adxRBExplorerIntroVideo_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ShowIntro();
        }

        /// <summary>
        /// Same precondition as the IC button. A failure here disables the new mail merge button
        /// and the second desktop button instead, and a successful check launches with the default
        /// version 0.
        /// </summary>
        private void adxRBExplorerMailMergeDesktop_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (DesktopMailMergeManager == null || DesktopMailMergeManager.MailMergeFolder == null)
            {
                adxCommandBarButtonMailMerge.Enabled = false;
                this.adxRBExplorerNewMailMerge.Enabled = false;
                adxRBExplorerMailMergeDesktop2.Enabled = false;
                return;
            }
            LaunchDesktopMailMerge();
        }

        /// <summary>
        /// Disables the same three controls as the first desktop handler when the manager or folder
        /// is missing, but launches with version 2.
        /// </summary>
        private void adxRBExplorerMailMergeDesktop2_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (DesktopMailMergeManager == null || DesktopMailMergeManager.MailMergeFolder == null)
            {
                adxCommandBarButtonMailMerge.Enabled = false;
                this.adxRBExplorerNewMailMerge.Enabled = false;
                adxRBExplorerMailMergeDesktop2.Enabled = false;
                return;
            }
            LaunchDesktopMailMerge(2);
        }

        private void adxRBExplorerMailMergeCloud_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            LaunchCloudMailMerge();
        }

        /// <summary>
        /// Visible is recomputed outright rather than vetoed: the button shows only while the
        /// account is Active and the mail merge manager and its folder both exist. For Enabled, a
        /// proposed true is turned off for users who are not IC users, the reverse of the dashboard
        /// rule.
        /// </summary>
        private void AdxRBExplorerMailMergeDesktop2_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
            {
                e.Value = (AccountStatus == CMAccountStatus.Active && DesktopMailMergeManager != null && DesktopMailMergeManager.MailMergeFolder != null);
            }
            if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
            {
                try
                {
                    if ((bool)e.Value)
                    {
                        if (!IsICUser)
                        {
                            e.Value = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Visibility of the cloud mail merge button mirrors ConnectedToOutlook each time Office
        /// asks; Enabled is left as proposed.
        /// </summary>
        private void adxRBExplorerMailMergeCloud_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
            {
                e.Value = ConnectedToOutlook;
            }
        }

        /// <summary>
        /// Same steps as the first desktop mail merge handler: check the manager and folder,
        /// disable the three mail merge controls on failure, otherwise launch with version 0.
        /// </summary>
        private void adxRBExplorerNewMailMerge_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (DesktopMailMergeManager == null || DesktopMailMergeManager.MailMergeFolder == null)
            {
                adxCommandBarButtonMailMerge.Enabled = false;
                this.adxRBExplorerNewMailMerge.Enabled = false;
                adxRBExplorerMailMergeDesktop2.Enabled = false;
                return;
            }
            LaunchDesktopMailMerge();
        }

        /// <summary>
        /// ActiveExplorer hands back a COM reference that this method owns, so it is released right
        /// after ShowPreferences returns rather than left for garbage collection. Clearing the
        /// variable keeps it from being used after release.
        /// </summary>
        private void adxRBExplorerPreferences_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                Microsoft.Office.Interop.Outlook.Explorer explorer = OutlookApp.ActiveExplorer();
                ShowPreferences(explorer);
                Log.Verbose("Calling ReleaseComObject on Explorer");
                Marshal.ReleaseComObject(explorer);
                explorer = null;
            }
        }

        private void adxRBExplorerSendLogfiles_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            SendLogFiles();
        }

        /// <summary>
        /// Same sequence as the Preferences button: open preferences for the active explorer, then
        /// release the explorer reference.
        /// </summary>
        private void adxRDBLExplorerHome_OnAction(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                Microsoft.Office.Interop.Outlook.Explorer explorer = OutlookApp.ActiveExplorer();
                ShowPreferences(explorer);
                Log.Verbose("Calling ReleaseComObject on Explorer");
                Marshal.ReleaseComObject(explorer);
                explorer = null;
            }
        }

        /// <summary>
        /// Same sequence as the Preferences button: open preferences for the active explorer, then
        /// release the explorer reference.
        /// </summary>
        private void adxRDBLInlineReply_OnAction(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                Microsoft.Office.Interop.Outlook.Explorer explorer = OutlookApp.ActiveExplorer();
                ShowPreferences(explorer);
                Log.Verbose("Calling ReleaseComObject on Explorer");
                Marshal.ReleaseComObject(explorer);
                explorer = null;
            }
        }

        /// <summary>
        /// Inspector variant: preferences open against the active inspector, whose reference is
        /// released once ShowPreferences returns. There is no logging scope here, unlike the
        /// explorer variants.
        /// </summary>
        private void adxRDLComposeMM_OnAction(object sender, IRibbonControl control, bool pressed)
        {
            Microsoft.Office.Interop.Outlook.Inspector inspector = OutlookApp.ActiveInspector();
            ShowPreferences(inspector);
            Marshal.ReleaseComObject(inspector);
            inspector = null;
        }

        /// <summary>
        /// Same inspector sequence as the compose mail merge dropdown handler.
        /// </summary>
        private void adxRDLInspectorCompose_OnAction(object sender, IRibbonControl control, bool pressed)
        {
            Microsoft.Office.Interop.Outlook.Inspector inspector = OutlookApp.ActiveInspector();
            ShowPreferences(inspector);
            Marshal.ReleaseComObject(inspector);
            inspector = null;
        }

        /// <summary>
        /// Same inspector sequence as the compose mail merge dropdown handler.
        /// </summary>
        private void adxRDLInspectorRead_OnAction(object sender, IRibbonControl control, bool pressed)
        {
            Microsoft.Office.Interop.Outlook.Inspector inspector = OutlookApp.ActiveInspector();
            ShowPreferences(inspector);
            Marshal.ReleaseComObject(inspector);
            inspector = null;
        }

        /// <summary>
        /// Enabled is computed in three steps. If Office proposes true for an IC user, the value
        /// becomes false. Otherwise the proposal is replaced by the feature check: true when custom
        /// features are not in use, or when an override exists whose DisableMailMerge is false. A
        /// surviving true is then cleared unless AccountStatus is Active. Example: a proposed false
        /// for a non-IC user with custom features off becomes true, then false again if the account
        /// is not Active.
        /// </summary>
        private void adxRMExplorerMailMerge_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
            {
                try
                {
                    if ((bool)e.Value && IsICUser)
                    {
                        e.Value = false;
                    }
                    else
                    {
                        e.Value = !Settings.UseCustomFeatures() || (Settings.FeatureOverride != null && !Settings.FeatureOverride.Features.DisableMailMerge);
                    }
                    if ((bool)e.Value)
                    {
                        if (AccountStatus != CMAccountStatus.Active)
                        {
                            e.Value = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// After the plain-text command runs, the active compose window's template and tracking
        /// buttons are invalidated so Office queries their properties again. The null-conditional
        /// calls skip any button a compose wrapper lacks. A missing inspector or one without a
        /// compose wrapper leads to no action.
        /// </summary>
        private void adxRibbonCommandPlainText_OnAction(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e)
        {
            InspectorWrapper inspectorWrapper = GetActiveInspectorWrapper();
            if (inspectorWrapper != null && inspectorWrapper.ComposeWrapper != null)
            {
                inspectorWrapper.ComposeWrapper.adxRBInspectorComposeSFTemplates?.Invalidate();
                inspectorWrapper.ComposeWrapper.adxRBInspectorComposeTrackEmail?.Invalidate();
                inspectorWrapper.ComposeWrapper.adxRBInspectorComposeTrackHyperlinks?.Invalidate();
            }
            inspectorWrapper = null;
        }

        /// <summary>
        /// Assumes DesktopMailMergeManager is not null; each caller shown checks it and its
        /// MailMergeFolder first. The version value is passed through unchanged.
        /// </summary>
        private void LaunchDesktopMailMerge(int version = 0)
        {
            DesktopMailMergeManager.MAILMERGE_Start(version);
        }

        /// <summary>
        /// Files a mail item in Salesforce against the sObjects chosen in the dashboard helper and
        /// tags the item with the added-to-Salesforce category on success. Returns false for
        /// missing settings, helper or item, when no sObjects are selected, when the upload reports
        /// failure, or when anything throws. attachments may be null and is passed on as given.
        /// </summary>
        internal bool AddEmailToSalesForce(Outlook.MailItem mailItem, DashboardHelper dashboardHelper, List<string> attachments = null)
        {
            using (Log.DebugCall())
            {
                bool isSuccess = false;
                try
                {
                    if (Settings == null)
                    {
                        Log.Error("Null settings");
                        return false;
                    }
                    if (dashboardHelper == null)
                    {
                        Log.Error("dashboardHelper = null!");
                        return false;
                    }
                    if (mailItem == null)
                    {
                        Log.Error("mailItem = null!");
                        return false;
                    }
                    string sObjects = dashboardHelper.GetSObjects();

                    if (!string.IsNullOrEmpty(sObjects))  // Empty strings means there are no fields to update.
                    {
                        // The sender comes from the RDO lookup first. When that yields no address,
                        // the SMTP address of the item's sending account is used. If both fail,
                        // the sender stays an empty string rather than null.
                        CMEmailAddress sender = OutlookUtility.GetSenderEmailAddressRDO(mailItem);
                        string senderEmailAddress = "";
                        if (sender != null && !string.IsNullOrEmpty(sender.EmailAddress))
                        {
                            senderEmailAddress = sender.EmailAddress;
                            Log.VerboseFormat("mailItem.SenderEmailAddress = '{0}'", senderEmailAddress);
                        }
                        else
                        {
                            Outlook.Account sendingAccount = null;
                            try
                            {
                                // SendUsingAccount returns a COM object owned by this method, so
                                // the finally block releases it whether reading SmtpAddress
                                // succeeds or throws.
                                sendingAccount = mailItem.SendUsingAccount;
                                if (sendingAccount != null)
                                {
                                    senderEmailAddress = sendingAccount.SmtpAddress;
                                    Log.DebugFormat("mailItem.SenderEmailAddress = '{0}' (sending account address)", senderEmailAddress);
                                }
                                else
                                {
                                    Log.Warn("Could not get sending account");
                                }
                            }
                            catch (Exception exSendingAccount)
                            {
                                Log.Error(exSendingAccount);
                            }
                            finally
                            {
                                if (sendingAccount != null)
                                {
                                    Marshal.ReleaseComObject(sendingAccount);
                                    sendingAccount = null;
                                }
                            }
                        }
                        Log.Verbose("mailItem.Subject = '" + mailItem.Subject + "'");
                        // Recipient lists are built separately for To and CC, and only the address
                        // strings are sent; BCC recipients are not collected here.
                        List<string> to = OutlookUtility.GetRecipientEmailAddressListByType(mailItem, Outlook.OlMailRecipientType.olTo).Select(a => a.EmailAddress).ToList();
                        List<string> cc = OutlookUtility.GetRecipientEmailAddressListByType(mailItem, Outlook.OlMailRecipientType.olCC).Select(a => a.EmailAddress).ToList();
                        // The upload receives the plain-text Body, the Outlook-side email id and
                        // the optional attachment list in one call, and its boolean result becomes
                        // this method's return value.
                        isSuccess =
                            dashboardHelper.AddToSalesforceHelper.AddEmailToSalesForceWithAttachmentViaV2API(
                                senderEmailAddress, to, cc, mailItem.Subject, mailItem.Body, sObjects, OutlookUtility.GetEmailId(mailItem), attachments);
                        if (isSuccess)
                        {
                            Log.Verbose("Email draft added to Salesforce");
                            // The category is applied only after a confirmed upload, so a tagged
                            // item always reflects a successful add from this path.
                            OutlookUtility.AssignCategoryToMailItem(mailItem, outlookCategoryAddedToSalesForce);
                            Log.Verbose("Email draft categories assigned");
                        }
                        else
                        {
                            Log.Error("AddEmailToSalesForce returned false");
                        }
                    }
                    else
                    {
                        // An empty sObjects string counts as an error only on the Salesforce
                        // templates page; on other page types it is expected and logged at verbose
                        // level.
                        if (dashboardHelper.PageType == DashboardHelper.CMPageTypes.SalesforceTemplatesPage)
                        {
                            Log.Error("No sobjects exist.");
                        }
                        else
                        {
                            Log.VerboseFormat("No sobjects exist (PageType: {0}).", dashboardHelper.PageType);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                return isSuccess;
            }
        }

        /// <summary>
        /// Runs during COM registration of the add-in assembly and delegates registration for the
        /// given type entirely to Add-in Express.
        /// </summary>
        [ComRegisterFunction]
        public static void AddinRegister(Type t)
        {
            ADXAddinModule.ADXRegister(t);
        }

        /// <summary>
        /// Wraps a newly opened inspector and registers it under the wrapper's Id. The two login
        /// flags are a snapshot of module state at creation: an Active account status and a
        /// non-null SalesForceUserInfo. Later sign-ins do not update them here. Subscribing to
        /// Closed lets the module react when the window closes. Returns Guid.Empty when the factory
        /// gives null or any step, including the insert, throws.
        /// </summary>
        internal Guid AddInspectorToWrappedInspectorsList(Outlook.Inspector inspector)
        {
            using (Log.DebugCall())
            {
                try
                {
                    InspectorWrapper inspWrapper = InspectorWrapper.CreateWrapperFor(inspector, this.Settings, false);
                    if (inspWrapper != null)
                    {
                        if (AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active)
                        {
                            inspWrapper.LoggedIntoPrivoRia = false;
                        }
                        else
                        {
                            inspWrapper.LoggedIntoPrivoRia = true;
                        }
                        if (AddinModule.CurrentInstance.SalesForceUserInfo != null)
                        {
                            inspWrapper.LoggedIntoSalesforce = true;
                        }
                        else
                        {
                            inspWrapper.LoggedIntoSalesforce = false;
                        }
                        inspWrapper.Closed += InspectorWrapper_Closed;
                        wrappedInspectors.Add(inspWrapper.Id, inspWrapper);
                        Log.DebugFormat("Added InspectorWrapper ID :{0} ({1} current wrappers)", inspWrapper.Id, wrappedInspectors.Count);
                        return inspWrapper.Id;
                    }
                    else
                    {
                        Log.Warn("Wrapper not created.");
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Registers an explorer at most once. If a wrapper already holds an equal COM object, its
        /// Id is returned and no second wrapper is added. Otherwise a new wrapper is built with the
        /// caller's toBeReleased flag and registered under its Id with a Closed handler, and that
        /// Id is returned. Exceptions yield Guid.Empty.
        /// </summary>
        internal Guid AddExplorerToWrappedExplorersList(Outlook.Explorer explorer, bool toBeReleased)
        {
            using (Log.DebugCall())
            {
                try
                {
                    Guid explorerId = GetExplorerIdByMatchingExplorer(explorer);
                    if (explorerId != Guid.Empty)
                    {
                        foreach (KeyValuePair<Guid, ExplorerWrapper> entry in wrappedExplorers)
                        {
                            if (entry.Key == explorerId)
                            {
                                Log.Error("Explorer already in wrappedExplorers list.");
                                return explorerId;
                            }
                        }
                    }
                    ExplorerWrapper explWrapper;
                    explWrapper = new ExplorerWrapper(explorer, toBeReleased);
                    if (explWrapper != null)
                    {
                        explWrapper.Closed += ExplorerWrapper_Closed;
                        wrappedExplorers.Add(explWrapper.Id, explWrapper);
                        Log.DebugFormat("Added ExplorerWrapper ID :{0} ({1} current wrappers)", explWrapper.Id, wrappedExplorers.Count);
                        return explWrapper.Id;
                    }
                    Log.Error("Wrapper not created.");
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Counterpart to AddinRegister, run when the assembly is unregistered from COM.
        /// </summary>
        [ComUnregisterFunction]
        public static void AddinUnregister(Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch blocks here receive corrupted-state
        /// exceptions raised by the native security manager. Without it, such exceptions would
        /// bypass managed catch blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void AddToTrustedSites()
        {
            using (Log.DebugCall())
            {
                try
                {
                    // Zone 2 is the zone the log messages call Trusted Sites; 0 is the only value
                    // passed as the mapping flags.
                    UInt32 zoneId = 2;
                    UInt32 zoneBlockedFlag = 0;

                    // Creates the COM object for the given CLSID and casts it to
                    // IInternetSecurityManager. The wildcard pattern covers every HTTPS host under
                    // PrivoRiaDomain.
                    IInternetSecurityManager internetSecurityManager = (IInternetSecurityManager)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("7b8a2d94-0ac9-11d1-896c-00c04fb6bfc4")));
                    string url = string.Format("https://*.{0}", Settings.PrivoRiaDomain);
                    UInt32 zoneValue = 0;
                    int hr = 0;
                    try
                    {
                        // A throwing MapUrlToZone is turned into hr = -1 so the code falls through
                        // to creating the mapping. The method returns early only when the lookup
                        // succeeds and already reports zone 2, so repeated startups leave an
                        // existing mapping alone.
                        hr = internetSecurityManager.MapUrlToZone(url, out zoneValue, 0);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        hr = -1;
                    }
                    if (hr == 0 && zoneValue == zoneId)
                    {
                        return;
                    }
                    Log.Warn("Error calling MapUrlToZone, HRESULT = " + hr.ToString("x"));
                    try
                    {
                        // Uses the same -1 convention for SetZoneMapping. Only an HRESULT of 0
                        // counts as success, and the outcome is only logged, never returned.
                        hr = internetSecurityManager.SetZoneMapping(zoneId, url, zoneBlockedFlag);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        hr = -1;
                    }
                    if (hr == 0)
                    {
                        Log.InfoFormat("Pattern '{0}' successfully added to Trusted Sites.", url);
                    }
                    else
                    {
                        Log.ErrorFormat("Could not add pattern '{0}' to Trusted Sites.", url);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Makes sure the current user's Outlook mail option "Send Pictures With Document" is the
        /// DWORD 0 under the key for the running Office version. The version string is cut to four
        /// characters, so "16.0.5000.1000" gives the key segment "16.0". A missing key is created
        /// before writing. Returns true only when this call wrote the value, so an existing 0
        /// returns false.
        /// </summary>
        internal bool CheckOfficeRegistryKey()
        {
            bool isSuccess = false;

            using (Log.DebugCall())
            {
                try
                {
                    string registryValue = "Send Pictures With Document";
                    string version = OutlookApp.Version.Substring(0, 4);
                    string registryKeyPath = string.Format("Software\\Microsoft\\Office\\{0}\\Outlook\\Options\\Mail", version);

                    RegistryKey officeRegistryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKeyPath, true);
                    object regResult = null;
                    if (officeRegistryKey == null)
                    {
                        officeRegistryKey = Registry.CurrentUser.CreateSubKey(registryKeyPath);
                        officeRegistryKey.SetValue(registryValue, 0, RegistryValueKind.DWord);
                        regResult = officeRegistryKey.GetValue(registryValue);
                        officeRegistryKey.Close();
                        isSuccess = true;
                        Log.Info("Updated 'Send Pictures With Document' registry entry");
                    }
                    else
                    {
                        regResult = officeRegistryKey.GetValue(registryValue);
                        // A missing value or any non-zero value is overwritten with 0. A value
                        // that does not parse as an integer throws; the outer catch logs it and
                        // the method returns false.
                        if (regResult == null || Int32.Parse(regResult.ToString()) != 0)
                        {
                            officeRegistryKey.SetValue(registryValue, 0, RegistryValueKind.DWord);
                            regResult = officeRegistryKey.GetValue(registryValue);
                            officeRegistryKey.Close();
                            isSuccess = true;
                            Log.Info("'Send Pictures With Document' registry entry value retrieved: {0}", regResult);
                        }
                    }
                    // These checks only log the read-back result and do not change isSuccess.
                    if (officeRegistryKey == null)
                    {
                        Log.Warn("AddinModule.CheckOfficeRegistryKey: Registry key 'HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\X.0\\Outlook\\Options\\Mail' was not created. No error raised.");
                    }
                    else if (regResult == null)
                    {
                        Log.Debug($"AddinModule.CheckOfficeRegistryKey: Registry key value '{registryValue}' was not created. No error was raised.");
                    }
                    else if (Int32.Parse(regResult.ToString()) != 0)
                    {
                        Log.Warn($"AddinModule.CheckOfficeRegistryKey: Registry key value '{registryValue}' set to {regResult}, and could not be changed. No error was raised.");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("AddinModule.CheckOfficeRegistryKey: Checking Registry Key Failed: ", ex);
                }

                return isSuccess;
            }
        }

        /// <summary>
        /// Derives a product label from the first two characters of OutlookApp.Version. For
        /// example, "16.0.x" gives "16" and Outlook2016, "12" also sets IsOutlook2007, and an
        /// unlisted prefix such as "17" gives "Outlook.17". A version string shorter than two
        /// characters throws and is logged, leaving both properties as they were.
        /// </summary>
        private void CheckOutlookProductName()
        {
            try
            {
                string result = "";
                result = OutlookApp.Version.Substring(0, 2);
                if (result == "12")
                {
                    IsOutlook2007 = true;
                }

                switch (result)
                {
                    case "12":
                        OutlookProductName = "Outlook2007";
                        break;
                    case "14":
                        OutlookProductName = "Outlook2010";
                        break;
                    case "15":
                        OutlookProductName = "Outlook2013";
                        break;
                    case "16":
                        OutlookProductName = "Outlook2016";
                        break;
                    default:
                        OutlookProductName = "Outlook." + result;
                        break;
                }
            }
            catch (Exception ex)
            {

                Log.Error(ex);
            }
        }

        /// <summary>
        /// Writes the browser emulation DWORD for outlook.exe under the current user, choosing the
        /// value from the installed browser control version. Returns true once the value is
        /// written. Any failure, such as a missing Internet Explorer key making OpenSubKey return
        /// null, is logged and returns false.
        /// </summary>
        internal bool CreateBrowserKey(bool IgnoreIDocDirective = false)
        {
            using (Log.InfoCall())
            {
                bool isSuccess = false;
                try
                {
                    // This function is based upon the info here: http://msdn.microsoft.com/en-us/library/ee330731(v=vs.80).aspx

                    int ieBrowserVer = Convert.ToInt16(Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer").GetValue("Version").ToString().Substring(0, 1));

                    // The starting value read from the registry is only the first character of the
                    // Internet Explorer Version string, and it survives only when the WebBrowser
                    // control's major version is outside 8 to 11. Within that range the control's
                    // version picks the value: with IgnoreIDocDirective set, the codes 8888, 9999,
                    // 10001 or 11001; otherwise 8000, 9000 or 11000, with IE10 also mapped to
                    // 11000.
                    System.Windows.Forms.WebBrowser wb = new System.Windows.Forms.WebBrowser();
                    switch (wb.Version.Major)
                    {
                        case 8:
                            if (IgnoreIDocDirective)
                            {
                                ieBrowserVer = 8888;  // IDOC directive ignored in IE8 standards mode.
                            }
                            else
                            {
                                ieBrowserVer = 8000;
                            }
                            break;
                        case 9:
                            if (IgnoreIDocDirective)
                            {
                                ieBrowserVer = 9999;  // IDOC directive ignored in IE9 standards mode.
                            }
                            else
                            {
                                ieBrowserVer = 9000;
                            }
                            break;
                        case 10:
                            if (IgnoreIDocDirective)
                            {
                                ieBrowserVer = 10001;  // IDOC directive ignored in IE10 standards mode.
                            }
                            else
                            {
                                ieBrowserVer = 11000;  // Use IE11 emulation
                            }
                            break;
                        case 11:
                            if (IgnoreIDocDirective)
                            {
                                ieBrowserVer = 11001;  // IDOC directive ignored in IE11 standards mode.
                            }
                            else
                            {
                                ieBrowserVer = 11000;  // Use IE11 emulation
                            }
                            break;
                    }
                    // Set emulation registry key values
                    Registry.SetValue(Microsoft.Win32.Registry.CurrentUser.ToString() + browserKeyPath, "outlook.exe", ieBrowserVer, RegistryValueKind.DWord);
                    Log.InfoFormat("Browser emulation set to {0}", ieBrowserVer);
                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                return isSuccess;
            }
        }

        /// <summary>
        /// Returns the wrapper for Outlook's active explorer and registers a wrapper on the fly if
        /// the explorer is unknown. With no active explorer, it falls back to the first registered
        /// wrapper in enumeration order, or null if none exist. Returns null when registration
        /// fails or the Id lookup throws.
        /// </summary>
        internal ExplorerWrapper GetActiveExplorerWrapper()
        {
            using (Log.VerboseCall())
            {
                ExplorerWrapper explWrapper = null;
                try
                {
                    Outlook.Explorer explorer = null;
                    explorer = OutlookApp.ActiveExplorer();
                    if (explorer == null)
                    {
                        // This should never happen.
                        foreach (KeyValuePair<Guid, ExplorerWrapper> entry in wrappedExplorers)
                        {
                            Log.Error("Null ActiveExplorer! Returning first ExplorerWrapper");
                            return entry.Value;
                        }
                        Log.Error("Null ActiveExplorer! Returning null!");
                        return null;
                    }
                    Guid explorerId = GetExplorerIdByMatchingExplorer(explorer);
                    bool hasDisposeBeenCalled = true;
                    if (explorerId == Guid.Empty)
                    {
                        // The new ActiveExplorer is not in the list, so add it.
                        Log.Warn("Empty GUID! Trying fallback");
                        // The new wrapper is created with toBeReleased true and keeps this very
                        // explorer reference. For that reason hasDisposeBeenCalled is cleared and
                        // the reference is not released below, since releasing the shared runtime
                        // callable wrapper would also invalidate the wrapper's copy.
                        AddExplorerToWrappedExplorersList(explorer, true);
                        explorerId = GetExplorerIdByMatchingExplorer(explorer);
                        hasDisposeBeenCalled = false;
                        if (explorerId == Guid.Empty)
                        {
                            Log.Error("GUID still empty! Returning null wrapper");
                            return null;
                        }
                    }
                    try
                    {
                        explWrapper = wrappedExplorers[explorerId];
                        Log.Verbose(string.Format("Returning wrapper {0}", explorerId));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                    // For an explorer that was already registered, this method's own reference is
                    // released once the wrapper has been found.
                    if (hasDisposeBeenCalled)
                    {
                        Marshal.ReleaseComObject(explorer);
                        explorer = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                return explWrapper;
            }
        }

        /// <summary>
        /// Looks up the wrapper for Outlook's active inspector. No open inspector, or a throwing
        /// ActiveInspector call, yields null. Otherwise the inspector reference is released after
        /// the lookup, whether or not a wrapper matched.
        /// </summary>
        internal InspectorWrapper GetActiveInspectorWrapper()
        {
            using (Log.VerboseCall())
            {
                Outlook.Inspector inspector = null;
                try
                {
                    inspector = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                if (inspector != null)
                {
                    InspectorWrapper inspectorWrapper = null;
                    try
                    {
                        inspectorWrapper = GetInspectorWrapper(inspector);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                    Marshal.ReleaseComObject(inspector);
                    inspector = null;
                    return inspectorWrapper;
                }
                return null;
            }
        }

        /// <summary>
        /// Static so callers holding only an inspector can find its wrapper through
        /// CurrentInstance. Entries are compared with COM Equals and the first match is returned.
        /// An exception on one entry is logged and the scan moves on, and null means no wrapper
        /// matched.
        /// </summary>
        internal static InspectorWrapper GetInspectorWrapper(Outlook.Inspector inspector)
        {
            InspectorWrapper retVal = null;
            try
            {
                if (inspector == null)
                {
                    Log.Error("Null inspector argument!");
                    return null;
                }
                AddinModule.CurrentInstance.GetInspectorIdByMatchingInspector(inspector);
                foreach (KeyValuePair<Guid, InspectorWrapper> entry in AddinModule.CurrentInstance.wrappedInspectors)
                {
                    try
                    {
                        if (entry.Value != null && (entry.Value.Inspector != null) && (inspector != null) && (inspector.Equals(entry.Value.Inspector)))
                        {
                            retVal = entry.Value;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return retVal;
        }

        /// <summary>
        /// The assembly version is read once and cached in AddinVersion. If reading fails, it stays
        /// null and the next call tries again.
        /// </summary>
        internal Version GetAddinVersion()
        {
            if (AddinVersion == null)
            {
                try
                {
                    AddinVersion = Assembly.GetExecutingAssembly().GetName().Version;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            return AddinVersion;
        }

        /// <summary>
        /// Creates the component container on first request and returns the same instance
        /// afterwards.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
                components = new System.ComponentModel.Container();
            return components;
        }

        /// <summary>
        /// Hands out one pre-fetched email session key and returns null when none is available.
        /// With an empty list, the calling thread blocks while the request started by
        /// GenerateEmailSessionKey is answered. Each key is removed when handed out, so it is used
        /// only once.
        /// </summary>
        internal string GetEmailSessionKeyFromList()
        {
            using (Log.InfoCall())
            {
                try
                {
                    string newEmailSessionKey = string.Empty;
                    if (newEmailSessionKeys.Count == 0)
                    {
                        Log.Info("No email sessions keys - sending request to server");
                        GenerateEmailSessionKey();
                        // This waits up to six one-second sleeps, about six seconds, for the
                        // key CMConnectWatcher adds when CMConnect's answer arrives.
                        for (int cntr = 0; newEmailSessionKeys.Count == 0 && cntr <= 5; cntr++)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    if (newEmailSessionKeys.Count > 0)
                    {
                        // Taking index 0 makes the list first-in first-out. Remove drops the first
                        // equal string, which is this same entry even if duplicates exist.
                        newEmailSessionKey = newEmailSessionKeys[0];
                        newEmailSessionKeys.Remove(newEmailSessionKey);
                        Log.InfoFormat("Key retrieved; removed from list - {0} remaining", newEmailSessionKeys.Count);
                        // Generate the next key, since you just used one.
                        GenerateEmailSessionKey();
                        return newEmailSessionKey;
                    }
                    else
                    {
                        Log.Error("No email session key found.");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Asks the backend for a new email session key through CMConnect: a CMConnect_*.xml
        /// request file for a GET of api/v1/email. CMConnect writes the answer as an ESK_*.txt
        /// file, which CMConnectWatcher adds to newEmailSessionKeys.
        /// </summary>
        internal void GenerateEmailSessionKey()
        {
            using (Log.InfoCall())
            {
                try
                {
                    // A request needs a signed-in session: Settings present, an Active account and
                    // a non-empty Cookie. Otherwise nothing is written and no key will arrive.
                    if (Settings == null || AccountStatus != CMAccountStatus.Active || string.IsNullOrEmpty(Cookie))
                    {
                        Log.Debug("Not signed in - skipping request for email session key");
                        return;
                    }

                    string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PrivoRia\\";
                    // A fresh Guid in each file name keeps separate requests from overwriting each
                    // other's files.
                    string filePath = folderPath + "CMConnect_" + Guid.NewGuid().ToString() + ".xml";
                    // The request is an XML document with url, method, accept and cookie children.
                    // PrivoRiaBaseURL is joined to the relative API path by plain concatenation,
                    // so it must end with a slash for the path to form correctly.
                    new System.Xml.Linq.XElement("connect",
                        new System.Xml.Linq.XElement("url", Settings.PrivoRiaBaseURL + "api/v1/email"),
                        new System.Xml.Linq.XElement("method", "GET"),
                        new System.Xml.Linq.XElement("accept", "application/json"),
                        new System.Xml.Linq.XElement("cookie", Cookie)).Save(filePath);
                    Log.DebugFormat("Request for email session key written to '{0}'", filePath);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Finds the key of the first wrapper whose Explorer equals the given COM object; entries
        /// with a null wrapper compare as unequal. A null argument throws on the first comparison
        /// and is logged, giving Guid.Empty. The warning is skipped only for an empty registry,
        /// where no match is normal.
        /// </summary>
        internal Guid GetExplorerIdByMatchingExplorer(Outlook.Explorer explorerToMatch)
        {
            try
            {
                // Use the first match we find from our wrapped explorers.
                foreach (KeyValuePair<Guid, ExplorerWrapper> entry in wrappedExplorers)
                {
                    if (explorerToMatch.Equals(entry.Value?.Explorer))
                    {
                        return entry.Key;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            if (wrappedExplorers?.Count != 0)  // okay if null
            {
                Log.Warn("Returning null GUID");
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Inspector counterpart of the explorer lookup: the first wrapper whose Inspector equals
        /// the argument gives its key. Here a null argument is rejected up front. A null wrapper
        /// entry throws and ends the scan with Guid.Empty, and the warning is logged even when the
        /// registry is empty.
        /// </summary>
        internal Guid GetInspectorIdByMatchingInspector(Outlook.Inspector inspectorToMatch)
        {
            try
            {
                if (inspectorToMatch == null)
                {
                    Log.Error("Null inspector argument!");
                    return Guid.Empty;
                }
                foreach (KeyValuePair<Guid, InspectorWrapper> entry in wrappedInspectors)
                {
                    if (inspectorToMatch.Equals(entry.Value.Inspector))
                    {
                        return entry.Key;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            Log.Warn("Returning null GUID");
            return Guid.Empty;
        }
    }
}
