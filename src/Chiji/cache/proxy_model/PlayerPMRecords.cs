namespace Chiji.cache.proxy_model
{
    /// <summary>
    /// Proxy-model record: one daily task of PlayerPM.dailyTasks, keyed by taskRId.
    /// </summary>
    public class DailyTaskPM
    {
        public int taskRId;
        public int count;
        public int status;
    }
}
