namespace swBackOfficeTask
{
    /// <summary>
    /// All values are milliseconds; 60000 is one minute.
    /// </summary>
    public enum swboTimeout
    {
        IdleInstanceTimeout = 60000,
        SchedulerTimeout = 60000,
        NodePingTimeout = 60000,
        /// <summary>
        /// The idle check ticks every 1000 ms, so SystemIdleTimeout of 180000 is about 180 ticks.
        /// </summary>
        SystemIdleTimerResolution = 1000,
        SystemIdleTimeout = 180000,

        ProcessCloseTimeout = 30000,

        ReportConsumerTimeout = 10000, // 10 seconds

        //wait for coordinator to respond for the ping
        CoordinatorPingTimeout = 60000, //60 seconds

        //network connection
        ConnectionTimeout = 60000,

        //marker synchronization between processes
        DataSyncTimeout = 20000, //maximum of 20 seconds to wait for data sync beats
        /// <summary>
        /// At 1500 ms between beats, the 20000 ms sync limit allows about 13 beats.
        /// </summary>
        DataSyncDelayTimeout = 1500, //wait 1.5 seconds between beats
        DataSyncLazyTimeout = 120000, //2 minutes

        NodeQuarantineTimeout = 30000, //30 seconds

        CallbackRefreshTimeout = 60000, //1 minute
    }

}
