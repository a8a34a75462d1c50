/*
 * Holds the settings chosen for an online match room as read-only values, fixed once at
 * construction.
 */
namespace thrts.Scene
{
    public class VSOnlineRoomInformation
    {
        public string RoomName { get; private set; }
        public string Mission { get; private set; }
        public int ObserverMax { get; private set; }
        public bool IsCoopMode { get; private set; }
        public bool IsForBeginner { get; private set; }
        public string Password { get; private set; }
        public int Port { get; private set; }
        public int Delay { get; private set; }

        /// <summary>
        /// The argument order differs from the property order: port and delay come right after
        /// mission and before observerMax.
        /// </summary>
        public VSOnlineRoomInformation(string roomName, string mission, int port, int delay, int observerMax, bool isCoopMode, bool isForBeginner, string password)
        {
            this.RoomName = roomName;
            this.Mission = mission;
            this.Port = port;
            this.Delay = delay;
            this.ObserverMax = observerMax;
            this.IsCoopMode = isCoopMode;
            this.IsForBeginner = isForBeginner;
            this.Password = password;
        }
    }
}
