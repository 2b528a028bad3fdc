/*
 * Contract for starting and stopping the caller service and for checking or requesting its
 * battery-optimization exemption.
 */
namespace ElbeDex.CallerId
{
    public interface ICallerService
    {
        void Start();
        void Stop();
        void RequestBatteryIgnore();
        bool IsBatteryIgnored();
    }
}
