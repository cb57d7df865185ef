// Stand-in for the host service's event pump (Evritra.VantageService.EventPump) and its
// in-service listeners (Evritra.VantageService.ContractHandler.EventPump): events fired into the
// pump reach every listener at once, and the in-service agent turns session-change events back
// into their arguments for the service's own modules.
using System;
using System.Collections.Concurrent;
using Evritra.VantageService.ContractHandler.CustomerInfo.SelfSelect;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.EventPump
{
	public class EventPump
	{
		public static EventPump Instance { get; } = new EventPump();

		/// <summary>
		/// Raised on the firing thread for every event.
		/// </summary>
		public event Action<Event> EventFired;

		public void FireEvent(Event ev)
		{
			Utilities.LogUtil.Logger.Debug("FireEvent " + ev?.Name);
			EventFired?.Invoke(ev);
		}
	}
}

namespace Evritra.VantageService.ContractHandler.EventPump
{
	public class InServiceEventAgent
	{
		public static InServiceEventAgent Instance { get; } = new InServiceEventAgent();

		private InServiceEventAgent()
		{
			global::Evritra.VantageService.EventPump.EventPump.Instance.EventFired += OnEvent;
		}

		public event EventHandler<SessionChangeEventArgs> SessionChangeEvent;

		public event EventHandler<SelfSelectConfig> SelfSelectChangeEvent;

		public event Action DependencyCheckedEvent;

		private void OnEvent(Event ev)
		{
			if (ev?.Name == KnownEvents.CurrentSessionChanged.ToString())
			{
				SessionChangeEvent?.Invoke(this, Serialization<SessionChangeEventArgs>.FromJson(ev.EventArgs));
			}
		}
	}

	/// <summary>
	/// The event subscription of one add-in, by name.
	/// </summary>
	public class EventAgent
	{
		private static readonly ConcurrentDictionary<string, EventAgent> Agents = new ConcurrentDictionary<string, EventAgent>();

		private EventAgent(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public bool Subscribed { get; private set; }

		public static EventAgent GetAgent(string name)
		{
			return Agents.GetOrAdd(name, n => new EventAgent(n));
		}

		public void InitializeEventSubscription()
		{
			Subscribed = true;
			Utilities.LogUtil.Logger.Info("Event subscription for " + Name);
		}
	}
}

namespace Evritra.VantageService.ContractHandler.CustomerInfo.SelfSelect
{
	/// <summary>
	/// The role, segment and tags the user chose for this device.
	/// </summary>
	public class SelfSelectConfig
	{
		public string SmbRole { get; set; }
		public string Segment { get; set; }
		public string CustomTags { get; set; }
	}
}
