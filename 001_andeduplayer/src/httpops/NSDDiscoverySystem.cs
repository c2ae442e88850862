using System;
using Android.App;
using Android.Content;
using Android.Net.Nsd;
using Android.Runtime;
using Android.Widget;
using HelperZone;

namespace and_eduplayer.httpops
{
	/// <summary>
	/// Only OnServiceFound acts; start, stop, loss and failure callbacks are ignored.
	/// </summary>
	public class NSDDiscoverySystem : Java.Lang.Object, NsdManager.IDiscoveryListener
	{
		private HTTPLocalDratalinServerProcessor processor;
		public NSDDiscoverySystem(HTTPLocalDratalinServerProcessor processor)
		{
			this.processor=processor;
		}

		public void Dispose()
		{
		
		}

		public void OnDiscoveryStarted(string serviceType)
		{
		
		}

		public void OnDiscoveryStopped(string serviceType)
		{
		
		}

		public void OnServiceFound(NsdServiceInfo serviceInfo)
		{
			// Host is null-conditional because a found service may not be resolved yet, so it
			// often logs empty.
			HelperGeneral.log("discovery found :"+serviceInfo.ServiceName+"/"+serviceInfo.ServiceType+" -> "+serviceInfo.Host?.ToString()+" : "+serviceInfo.Port.ToString());
			// The LAN server announces itself under its address with dashes for dots, so dashes
			// become dots again before the address reaches the found-devices list. A null ServiceName would throw here.
			processor.addDiscoveryItem(serviceInfo.ServiceName.Replace('-','.'));


		}

		public void OnServiceLost(NsdServiceInfo serviceInfo)
		{
		
		}

		public void OnStartDiscoveryFailed(string serviceType, NsdFailure errorCode)
		{
		
		}

		public void OnStopDiscoveryFailed(string serviceType, NsdFailure errorCode)
		{
		
		}

	}
}
