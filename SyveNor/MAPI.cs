/*
 * Collects To recipients and hands a subject and body to MAPISendMail, so the user's mail client
 * shows a filled-in message. AddRecipientTo only records recipients. SendMail copies them into one
 * unmanaged array of MapiRecipDesc structures, points the MapiMessage at it, makes the call and
 * then releases the copies.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SyveNor
{
    /// <summary>
    /// Sends mail through Simple MAPI (MAPISendMail in MAPI32.DLL), the user's mail client.
    /// </summary>
    public class MAPI
    {
        private const int MAPI_TO = 1;
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;

        /// <summary>
        /// Nothing removes entries, so every later send on this instance goes to all recipients
        /// added so far.
        /// </summary>
        private readonly List<MapiRecipDesc> m_recipients = new List<MapiRecipDesc>();

        public void AddRecipientTo(string email)
        {
            // The address carries the SMTP: address-type prefix; the display name is the bare
            // address.
            m_recipients.Add(new MapiRecipDesc { recipClass = MAPI_TO, name = email, address = "SMTP:" + email });
        }

        /// <summary>
        /// Opens the mail client's compose dialog with the message filled in. Returns the MAPI
        /// result code, 0 on success.
        /// </summary>
        public int SendMailPopup(string subject, string body)
        {
            // MAPI_LOGON_UI lets the client ask for a logon, and MAPI_DIALOG opens the compose
            // window instead of sending at once.
            return SendMail(subject, body, MAPI_LOGON_UI | MAPI_DIALOG);
        }

        private int SendMail(string subject, string body, int flags)
        {
            int size = Marshal.SizeOf(typeof(MapiRecipDesc));
            // The structures sit back to back, because recips expects an array: with structure
            // size s, the second recipient starts at recipients + s.
            IntPtr recipients = Marshal.AllocHGlobal(size * m_recipients.Count);
            try
            {
                for (int i = 0; i < m_recipients.Count; i++)
                    Marshal.StructureToPtr(m_recipients[i], recipients + i * size, false);

                MapiMessage message = new MapiMessage
                {
                    subject = subject,
                    noteText = body,
                    recipCount = m_recipients.Count,
                    recips = recipients
                };
                // MapiMessage is a class, so it is marshalled as a pointer to its fields.
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, flags, 0);
            }
            finally
            {
                // DestroyStructure frees the ANSI strings that StructureToPtr allocated for name
                // and address, before the block itself is freed.
                for (int i = 0; i < m_recipients.Count; i++)
                    Marshal.DestroyStructure(recipients + i * size, typeof(MapiRecipDesc));
                Marshal.FreeHGlobal(recipients);
            }
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
    }
}
