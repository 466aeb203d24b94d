namespace TrackAndMonitor.Services
{
    /// <summary>
    /// A backend answer's data; empty when the call failed.
    /// </summary>
    public class ServiceResponse<T>
    {
        public T Data { get; set; }
    }
}
