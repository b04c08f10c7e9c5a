using System;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace KIAssistent
{
    /// <summary>
    /// Splits a streamed body (server-sent events) into lines, without the line ends, and hands
    /// each on as it arrives; its text is the whole body, for an error's text.
    /// </summary>
    public class EventLines : DownloadHandlerScript
    {
        private readonly Action<string> _onLine;
        private readonly MemoryStream _all = new MemoryStream();
        private readonly MemoryStream _line = new MemoryStream();

        public EventLines(Action<string> onLine) { _onLine = onLine; }

        protected override string GetText() => Encoding.UTF8.GetString(_all.ToArray());

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            _all.Write(data, 0, dataLength);
            for (int i = 0; i < dataLength; i++)
            {
                if (data[i] != (byte)'\n')
                {
                    _line.WriteByte(data[i]);
                    continue;
                }
                _onLine(Encoding.UTF8.GetString(_line.ToArray()).TrimEnd('\r'));
                _line.SetLength(0);
            }
            return true;
        }
    }
}
