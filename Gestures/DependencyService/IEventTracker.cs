/*
 * Declares sending an event by id with no parameters, one named value or a map of values, plus an
 * app-open call that takes a device type.
 */
using System.Collections.Generic;

namespace Gestures.DependencyService
{
    public interface IEventTracker
    {
        void SendEvent(string eventId);
        void SendEvent(string eventId, string paramName, string value);
        void SendEvent(string eventId, IDictionary<string, string> parameters);
        void OpenApp(string deviceType);
    }
}
