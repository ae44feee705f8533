/*
 * Registered for DependencyService, every overload, OpenApp included, ends in the dictionary
 * overload, which writes one Info line tagged EventTracker.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Util;
using Gestures.DependencyService;

[assembly: Xamarin.Forms.Dependency(typeof(Gestures.Droid.Services.EventTracker))]
namespace Gestures.Droid.Services
{
    /// <summary>
    /// Writes each event to the log: the analytics service can't be had here.
    /// </summary>
    public class EventTracker : IEventTracker
    {
        public void SendEvent(string eventId)
        {
            // An empty dictionary logs the id alone.
            SendEvent(eventId, new Dictionary<string, string>());
        }

        public void SendEvent(string eventId, string paramName, string value)
        {
            // A null paramName throws, since Dictionary keys cannot be null.
            SendEvent(eventId, new Dictionary<string, string> { [paramName] = value });
        }

        public void SendEvent(string eventId, IDictionary<string, string> parameters)
        {
            // Each pair appends " key=value", so OpenApp("TV") logs "OpenApp deviceType=TV"; a
            // null dictionary makes Select throw.
            Log.Info("EventTracker", eventId + string.Concat(parameters.Select(p => $" {p.Key}={p.Value}")));
        }

        public void OpenApp(string deviceType)
        {
            SendEvent("OpenApp", "deviceType", deviceType);
        }
    }
}
