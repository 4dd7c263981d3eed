/*
 * View model for one email's statistics page. The constructor copies recipients, header
 * information and the three action lists out of a deserialized EmailStats. The properties raise
 * PropertyChanged when replaced, so bindings follow. AddToEmailActionsCollection merges all three
 * action lists into one collection, tagging each item with the list it came from.
 */
using TorneLin.JSONObjects;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TorneLin.ViewModel
{
    public class EmailStatsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.EmailStatsViewModel");

        /// <summary>
        /// Created up front so the constructor can add to them without null checks, even when the
        /// stats are null.
        /// </summary>
        private ObservableCollection<String> recipients = new ObservableCollection<String>();
        private Basic_Info basicEmailInfo;
        private ObservableCollection<EmailActions> currentEmailActions = new ObservableCollection<EmailActions>();

        public ObservableCollection<String> Recipients
        {
            get
            {
                return recipients;
            }
            set
            {
                // Compares references, so assigning the same collection raises nothing. Items
                // added to the existing collection are reported through its own CollectionChanged
                // event, not through this property.
                if (value != recipients)
                {
                    recipients = value;
                    NotifyPropertyChanged(nameof(Recipients));
                }
            }
        }

        public Basic_Info BasicEmailInfo
        {
            get
            {
                return basicEmailInfo;
            }
            set
            {
                if (value != basicEmailInfo)
                {
                    basicEmailInfo = value;
                    NotifyPropertyChanged(nameof(BasicEmailInfo));
                }
            }
        }

        public ObservableCollection<EmailActions> CurrentEmailActions
        {
            get
            {
                return currentEmailActions;
            }
            set
            {
                if (value != currentEmailActions)
                {
                    currentEmailActions = value;
                    NotifyPropertyChanged(nameof(CurrentEmailActions));
                }
            }
        }               

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="emailStats"></param>
        public EmailStatsViewModel(EmailStats emailStats)
        {
            try
            {
                // A null stats object leaves empty collections and a null BasicEmailInfo. Any
                // exception inside is logged and the partly filled model is kept.
                if (emailStats != null)
                {
                    if (emailStats.recipients != null)
                    {
                        foreach (String recipientEmail in emailStats.recipients)
                        {
                            Recipients.Add(recipientEmail);
                        }
                    }

                    // This runs inside the constructor, before any handler can be attached, so the
                    // assignment raises no PropertyChanged.
                    BasicEmailInfo = emailStats.basic_info;
                    // Actions are appended in this order, clicks then exports then opens, and are
                    // not sorted here. EmailActions.CompareTo gives newest first if a caller sorts
                    // them.
                    AddToEmailActionsCollection("Clicks", emailStats.clicks);
                    AddToEmailActionsCollection("Exports", emailStats.exports);
                    AddToEmailActionsCollection("Opens", emailStats.opens);                    
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("EmailStatsViewModel", ex.ToString());                
            }
        }

        /// <summary>
        /// converts the array into an observable collection format
        /// </summary>
        /// <param name="emailActionDesc"></param>
        /// <param name="emailActions"></param>
        public void AddToEmailActionsCollection(String emailActionDesc, EmailActions[] emailActions)
        {
            try
            {
                if (emailActions == null)
                {
                    return;
                }                                     

                foreach (EmailActions currEmailAction in emailActions)
                {
                    // The label is written onto the deserialized object itself, so the caller's
                    // EmailStats sees the same change. A null entry throws here, and the catch
                    // stops the loop, dropping the rest of that list.
                    currEmailAction.action = emailActionDesc;
                    CurrentEmailActions.Add(currEmailAction);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("EmailStatsViewModel.AddToEmailActionsCollection", ex.ToString());                
            }
        }

        /// <summary>
        /// notify the property change event
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(String propertyName)
        {
            // Copied to a local first so a handler removed on another thread between the check and
            // the call cannot leave a null to invoke.
            PropertyChangedEventHandler eventHandler = PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }            
        }
    }
}
