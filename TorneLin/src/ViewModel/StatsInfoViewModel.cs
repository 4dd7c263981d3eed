/*
 * Holds the TimeInfo lists a stats view shows, wrapped as TimeInfoViewModel items. There is one
 * list for a single-action view and separate click, export and open lists for global stats. Each
 * call to AddToTimeInfoCollection builds a fresh collection and swaps it in, and the class raises
 * no change events when it does.
 */
using TorneLin.JSONObjects;
using System;
using System.Collections.ObjectModel;

namespace TorneLin.ViewModel
{
    public class StatsInfoViewModel
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.StatsInfoViewModel");
        /// <summary>
        /// All four stay null until AddToTimeInfoCollection assigns them.
        /// </summary>
        public ObservableCollection<TimeInfoViewModel> CurrentTimeInfo { get; set; }
        public ObservableCollection<TimeInfoViewModel> CurrentClicksTimeInfo { get; set; }
        public ObservableCollection<TimeInfoViewModel> CurrentExportsTimeInfo { get; set; }
        public ObservableCollection<TimeInfoViewModel> CurrentOpensTimeInfo { get; set; }

        /**
         * constructor
         */
        public StatsInfoViewModel()
        {            
            
        }

        /**
         * add to the time info collection
         */
        public void AddToTimeInfoCollection(String actionDesc, TimeInfo[] timeInfoList, Boolean isGlobalStats)
        {
            try
            {
                ObservableCollection<TimeInfoViewModel> tempTimeInfo = new ObservableCollection<TimeInfoViewModel>();

                //add to the collection
                if (timeInfoList != null)
                {
                    foreach (TimeInfo currentTimeInfo in timeInfoList)
                    {
                        TimeInfoViewModel timeInfoModel = new TimeInfoViewModel();
                        // A null entry still yields a TimeInfoViewModel with default fields, since
                        // InitTimeInfo returns early on null.
                        timeInfoModel.InitTimeInfo(actionDesc, currentTimeInfo);
                        tempTimeInfo.Add(timeInfoModel);
                    }
                }

                if (isGlobalStats)
                {
                    // Matching ignores case, so "Clicks" and "clicks" both land here. Any other
                    // name builds the list and then drops it, and a null actionDesc throws and is
                    // logged.
                    if (actionDesc.ToLower().Equals("clicks"))
                    {
                        this.CurrentClicksTimeInfo = tempTimeInfo;
                    }
                    else if (actionDesc.ToLower().Equals("exports"))
                    {
                        this.CurrentExportsTimeInfo = tempTimeInfo;
                    }
                    else if (actionDesc.ToLower().Equals("opens"))
                    {
                        this.CurrentOpensTimeInfo = tempTimeInfo;
                    }
                }
                else
                {
                    // Outside global stats the action name only labels the items, and
                    // CurrentTimeInfo is replaced whatever that name is.
                    this.CurrentTimeInfo = tempTimeInfo;
                }                                
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("StatsInfoViewModel.AddToTimeInfoCollection [Action: " + actionDesc + "]", ex.ToString());
            }
        }
    }
}
