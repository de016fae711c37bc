using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// Extra state of a device, stored as XML in DeviceStates.StateData (root ExtraDeviceState);
    /// the SQL reads NotificationStatus, scheduleLevel, DeviceType and RoomId as int.
    /// </summary>
    public class ExtraDeviceState
    {
        public string PendingCommand;
        public DateTime CommandTime;
        public int NotificationStatus;
        public int scheduleLevel;
        public int DeviceType;
        public int RoomId;
    }

    /// <summary>
    /// One row of DeviceStates. Setting StateData parses it into Extra; UpdateExtraState writes
    /// Extra back into StateData. Extra is never null.
    /// </summary>
    public class DeviceState
    {
        private static readonly XmlSerializer extraSerializer = new XmlSerializer(typeof(ExtraDeviceState));
        private string stateData;
        private ExtraDeviceState extra;

        public int DeviceId;
        public int CompanyId;
        public DateTime LastUpdateTime;
        public DateTime StartTime;
        public string CurrentState;
        public string ErrorState;
        public string DownloadState;

        public string StateData
        {
            get { return stateData; }
            set
            {
                stateData = value;
                extra = null;
                try
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        using (StringReader sr = new StringReader(value))
                        {
                            extra = (ExtraDeviceState)extraSerializer.Deserialize(sr);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        public ExtraDeviceState Extra
        {
            get
            {
                if (extra == null)
                    extra = new ExtraDeviceState();
                return extra;
            }
            set { extra = value; }
        }

        public void UpdateExtraState()
        {
            using (StringWriter sw = new StringWriter())
            {
                extraSerializer.Serialize(sw, Extra);
                stateData = sw.ToString();
            }
        }
    }

    /// <summary>
    /// Extra data of a PPC command, stored as XML in PPCCommands.StateData.
    /// </summary>
    public class PPCCommandExtra
    {
        public List<int> DeviceIds;
        public List<string> DeviceStates;
        public List<string> DeviceMessages;
    }

    public class PPCCommand
    {
        public int PPCID;
        public int EndFlag;
        public PPCCommandExtra Extra;

        /// <summary>
        /// Makes sure Extra exists before it is written to StateData.
        /// </summary>
        public void UpdateExtraState()
        {
            if (Extra == null)
                Extra = new PPCCommandExtra();
        }
    }
}
