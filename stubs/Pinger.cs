// Stand-in for the maker's adapter utilities: pings one address with
// System.Net.NetworkInformation.Ping and reports the outcome with the asset it was made for.
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.Adapters.Utils
{
    public enum PingerStatus
    {
        Success,
        Failure
    }

    public class Pinger
    {
        private readonly IPAddress address;
        private readonly Asset asset;

        public Pinger(IPAddress address, Asset asset)
        {
            this.address = address;
            this.asset = asset;
        }

        public event Action<PingerStatus, Asset> StatusRetrieved;

        public async Task SendAsync()
        {
            var status = PingerStatus.Failure;

            try
            {
                using (var ping = new Ping())
                {
                    var reply = await ping.SendPingAsync(address, 2000);
                    if (reply.Status == IPStatus.Success)
                    {
                        status = PingerStatus.Success;
                    }
                }
            }
            catch (PingException)
            {
            }

            StatusRetrieved?.Invoke(status, asset);
        }
    }
}
