// Interface so I can put all the dashboard URL refreshing logic in AddinModule for select types. 

namespace PrivoRia
{
    internal interface IItemWrapper
    {
        string CachedDashboardURL { get; set; } 
        /// <summary>
        /// Per-item state flags that every wrapped item type must expose.
        /// </summary>
        bool Closing { get; set; }
        bool Initialized { get; set; }
    }
}
