/*
 * Forces the static constructors of a fixed list of service types to run in list order when the
 * scene starts. Any that throw are logged, and the rest still run. In the editor it first shows a
 * warning dialog if a process with the configured name is already running. ServicesStarted is
 * cleared at the start of Start and set afterwards, whether or not every type initialized.
 */
using System;
using System.Collections.Generic;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Services.IXNENOR;
using Race_Hub_Scripts.MelteNo.Manager;
using UnityEngine;

namespace ServicesAndManagers
{
	public class ServiceStartupManager : SingletonMonoBehaviour<ServiceStartupManager>
	{
		[SerializeField] private string raceHubProcessName = "RaceHub™";
		public static bool ServicesStarted;

		private readonly List<Type> _staticConstructorServicesToCall = new List<Type>
		{
			typeof(ErrorInformer),
			typeof(GlobalDeviceManager),
			typeof(SoftwareUpdateService),
			typeof(GlobalData),
			typeof(SimConnect),
			typeof(Forward),
			typeof(Receive),
			typeof(FileNameHelpers),
		};
		
		private void Start()
		{
			if (DebugManager.IsEditor && CheckIfExistingInstanceExists())
				DialogBoxHandler.SpawnConfirmationDialog("RaceHub Already Running","You already have a RaceHub instance running!\nDevice communication may not work correctly", "Ok", null, DialogBoxQueuePriority.Default);
			
			ServicesStarted = false;
			var servicesStaticInitFailed = new List<string>();
			
			Debug.Log("Starting services");

			// Call static constructors in the correct order
			foreach (var service in _staticConstructorServicesToCall)
			{
				try
				{
					// RunClassConstructor runs a type initializer at most once, so a type already
					// initialized elsewhere is a no-op here. A throwing initializer surfaces as
					// TypeInitializationException.
					System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(service.TypeHandle);
				}
				catch (Exception e)
				{
					servicesStaticInitFailed.Add(service.Name);
					Debug.LogException(e);
				}
			}
						
			ServicesStarted = true;
			Debug.Log("Services Initialized");
			if (servicesStaticInitFailed.Count <= 0)
				return;
			Debug.Log("Following services failed during static initialization:");
			foreach (var failedStr in servicesStaticInitFailed)
			{
				Debug.Log(failedStr);
			}
		}

		private bool CheckIfExistingInstanceExists()
		{
			// Matches by process name without the extension, and any matching process counts.
			return System.Diagnostics.Process.GetProcessesByName(raceHubProcessName).Length > 0;
		}
	}
}
