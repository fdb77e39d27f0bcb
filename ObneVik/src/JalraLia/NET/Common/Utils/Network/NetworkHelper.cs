using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace JalraLia.NET.Common.Utils.Network
{
	public interface ILanDeviceFoundHandler
	{
		void OnLanDeviceFound(string ip, string name, string macAddress);
	}

	/// <summary>
	/// Looks for the hosts of this PC's local networks: every address of each IPv4 network an interface is up on
	/// (at most its /24) is pinged, and each host that answers is reported to the handler with its DNS name
	/// (the address when it has none), on the main dispatcher. The MAC address is not known here and is reported empty.
	/// </summary>
	public class NetworkHelper
	{
		private const int PingTimeoutMs = 300;
		private readonly ILanDeviceFoundHandler _handler;
		private bool _isRunning;

		public event Action OnRefreshStarted;
		public event Action OnRefreshFinished;

		public NetworkHelper(ILanDeviceFoundHandler handler)
		{
			_handler = handler;
		}

		/// <summary>Starts a sweep in the background (none while one runs); OnRefreshFinished follows it in every case.</summary>
		public void PingAll()
		{
			if (_isRunning)
				return;
			_isRunning = true;
			OnRefreshStarted?.Invoke();
			Task.Run(() =>
			{
				try
				{
					Task.WaitAll(LocalHosts().Select(PingOne).ToArray());
				}
				catch (Exception) { }
				finally
				{
					ThreadHelper.ExecuteInMainDispatcher(() =>
					{
						_isRunning = false;
						OnRefreshFinished?.Invoke();
					});
				}
			});
		}

		private async Task PingOne(IPAddress address)
		{
			try
			{
				using (var ping = new Ping())
				{
					PingReply reply = await ping.SendPingAsync(address, PingTimeoutMs);
					if (reply.Status != IPStatus.Success)
						return;
				}
				string name = address.ToString();
				try
				{
					name = (await Dns.GetHostEntryAsync(address)).HostName;
				}
				catch (SocketException) { }
				ThreadHelper.ExecuteInMainDispatcher(() => _handler.OnLanDeviceFound(address.ToString(), name, string.Empty));
			}
			catch (Exception) { }
		}

		private static IEnumerable<IPAddress> LocalHosts()
		{
			var hosts = new HashSet<IPAddress>();
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					continue;
				foreach (UnicastIPAddressInformation info in nic.GetIPProperties().UnicastAddresses)
				{
					if (info.Address.AddressFamily != AddressFamily.InterNetwork)
						continue;
					byte[] own = info.Address.GetAddressBytes();
					for (int last = 1; last < 255; last++)
					{
						if (last != own[3])
							hosts.Add(new IPAddress(new[] { own[0], own[1], own[2], (byte)last }));
					}
				}
			}
			return hosts;
		}
	}
}
