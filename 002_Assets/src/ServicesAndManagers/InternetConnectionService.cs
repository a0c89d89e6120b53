/*
 * Caches whether the machine can reach the internet and refreshes that answer lazily when the
 * static property is read. A check resolves a configured host to its first IPv4 address and pings
 * it. If that fails, it falls back to downloading a small test file and comparing its text.
 * Results are mirrored into an inspector field, and checks go through RunActionWhenInstanceExists
 * because they read the instance's serialized settings.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using JetBrains.Annotations;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Services;
using UnityEngine;

namespace ServicesAndManagers
{
	public class InternetConnectionService : SingletonMonoBehaviour<InternetConnectionService>
	{
		#region Inspector Fields

		[SerializeField] private string addressToPing;
		[SerializeField] private int pingTimeout = 1000;

		[SerializeField,UsedImplicitly] private bool isConnected;

		#endregion

		#region	Private Fields

		private static bool _isConnectedToInternet;
		/// <summary>
		/// MinValue forces a check on the first read.
		/// </summary>
		private static DateTime _timeLastCheck = DateTime.MinValue;
		
		#endregion

		#region	Properties

		public static bool IsConnectedToInternet
		{
			get
			{
				// Perform check if it's been unusually long time since last successful
				if ((DateTime.Now - _timeLastCheck).TotalMinutes > 1 || (!_isConnectedToInternet && (DateTime.Now - _timeLastCheck).TotalSeconds > 1.0))
					CheckInternetConnectionState();
				return _isConnectedToInternet;
			}
			private set
			{
				_isConnectedToInternet = value;
				RunActionWhenInstanceExists(() =>
				{
					Instance.isConnected = value;
				});
			}
		}
		
		#endregion

		#region	Unity Methods

		private void Awake()
		{
			CheckInternetConnectionState();
		}
		
		#endregion

		#region	Static Methods
		
		public static void CheckInternetConnectionState()
		{
			RunActionWhenInstanceExists(CheckInternetConnectionStateInternal);
		}
		
		private static void CheckInternetConnectionStateInternal()
		{
			// Stamped before any network work, so reads during or just after a slow or failing
			// check don't start another one.
			_timeLastCheck = DateTime.Now;

			IPHostEntry hostEntry = null;
			IPAddress ip = null;
			try
			{
				hostEntry = Dns.GetHostEntry(Instance.addressToPing);
			}
			catch (Exception e)
			{
				ErrorInformer.AddErrorMessage("Unable to resolve DNS host entry");
				ErrorInformer.AddException(e);
				IsConnectedToInternet = false;
			}

			if (!(hostEntry is null))
				ip = hostEntry.AddressList.FirstOrDefault(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

			if(ip is null)
			{
				IsConnectedToInternet = false;
				ErrorInformer.AddMessageWithTrace("Unable to connect to internet - Didn't find IpV4 address to download site");
			}

			using Ping ping = new Ping();
			try
			{
				if (!(ip is null))
				{
					// pingTimeout is in milliseconds, and any status other than Success counts as
					// offline.
					var response = ping.Send(ip, Instance.pingTimeout);
					IsConnectedToInternet = response != null && response.Status == IPStatus.Success;
				}
			}
			catch (Exception e)
			{
				ErrorInformer.AddErrorMessage("Unable to connect to internet - Ping failed");
				ErrorInformer.AddException(e);
				IsConnectedToInternet = false;
			}
			
			if (_isConnectedToInternet)
			{
				ErrorInformer.AddMessage("Connected to internet with Ping");
				return;
			}

			// Fallback check: only an exact match of the downloaded UTF-8 text sets the flag. A
			// mismatch leaves the false set by the earlier steps.
			try
			{
				byte[] buffer = new System.Net.WebClient().DownloadData("https://download.vendor.example/racehub/InternetConnectionTest.txt");
				if (System.Text.Encoding.UTF8.GetString(buffer).Equals("Hej"))
					IsConnectedToInternet = true;
			}
			catch (Exception e)
			{
				ErrorInformer.AddErrorMessage("Unable to connect to internet - File download unsuccessful");
				ErrorInformer.AddException(e);
				IsConnectedToInternet = false;
			}

			if (_isConnectedToInternet)
				ErrorInformer.AddMessage("Connected to internet with File download");

		}
		
		#endregion
	}
}
