// Stand-in for the analytics service's client (events and screens sent to the analytics backend): printed.
namespace Device
{
    public static class AnalyticsService
    {
        // parameters: name, value, name, value, ...
        public static void LogEvent(string name, params string[] parameters)
        {
            var line = "[analytics] event " + name;
            for (int i = 0; i + 1 < parameters.Length; i += 2) line += (i == 0 ? ": " : ", ") + parameters[i] + "=" + parameters[i + 1];
            UnityEngine.Engine.Print(line);
        }

        public static void SetCurrentScreen(string screen) { UnityEngine.Engine.Print("[analytics] screen " + screen); }
    }
}
