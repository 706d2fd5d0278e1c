/*
 * Declares the MAPI IConverterSession COM interface, its class id and its option enums, plus a
 * MemoryStream that also implements the COM IStream. MAPIToMIMEStm takes an IMessage and an
 * IStream. Passing a ComMemoryStream as that IStream puts the MIME bytes the converter writes into
 * managed memory, where they can be read back as an ordinary stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace QuataVik.SyncService
{
    /// <summary>
    /// COM declarations of the MAPI IConverterSession, which turns a MAPI message into a MIME stream.
    /// </summary>
    public static class MAPIMessageConverter
    {
        public static Guid CLSID_IConverterSession = new Guid("4e3a7680-b77a-11d0-9da5-00c04fd65685");

        public enum ENCODINGTYPE
        {
            IET_BINARY = 0,
            IET_BASE64 = 1,
            IET_UUENCODE = 2,
            IET_QP = 3
        }

        public enum MIMESAVETYPE
        {
            SAVE_RFC822 = 0,
            SAVE_RFC1521 = 1
        }

        [Flags]
        public enum MAPITOMIMEFLAGS
        {
            CCSF_SMTP = 0x0002
        }

        /// <summary>
        /// IMessage is declared with no members because the message object is only handed on to the
        /// converter; none of its methods is called through this declaration.
        /// </summary>
        [ComImport, Guid("00020307-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMessage
        {
        }

        /// <summary>
        /// The interface derives from IUnknown, so its methods must be declared in the native
        /// vtable order; calls are dispatched by slot position, not by name.
        /// </summary>
        [ComImport, Guid("4b401570-b77b-11d0-9da5-00c04fd65685"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IConverterSession
        {
            /// <summary>
            /// PreserveSig makes each method return the raw HRESULT instead of throwing, so callers
            /// must check the int result themselves.
            /// </summary>
            [PreserveSig]
            int SetAddressBook(IntPtr pAddrBook);

            [PreserveSig]
            int SetEncoding(ENCODINGTYPE encodingType);

            /// <summary>
            /// PlaceHolder1 to PlaceHolder4 fill the slots of methods not used here, so that
            /// MIMEToMAPI, MAPIToMIMEStm and the setters after them reach their correct vtable
            /// entries.
            /// </summary>
            [PreserveSig]
            int PlaceHolder1();

            [PreserveSig]
            int MIMEToMAPI(IStream pstm, IMessage pmsg, string pszSrcSrv, uint ulFlags);

            [PreserveSig]
            int MAPIToMIMEStm(IMessage pmsg, IStream pstm, MAPITOMIMEFLAGS ulFlags);

            [PreserveSig]
            int PlaceHolder2();

            [PreserveSig]
            int PlaceHolder3();

            [PreserveSig]
            int PlaceHolder4();

            [PreserveSig]
            int SetTextWrapping(bool fWrapText, uint ulWrapWidth);

            [PreserveSig]
            int SetSaveFormat(MIMESAVETYPE mstSaveFormat);
        }
    }

    /// <summary>
    /// A MemoryStream that COM can write into through IStream.
    /// </summary>
    public class ComMemoryStream : MemoryStream, IStream
    {
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            // The count reported to COM is the number of bytes actually read, which is below cb
            // near the end of the stream; a zero pointer means the caller does not want the count.
            int read = base.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, read);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            base.Write(pv, 0, cb);
            // MemoryStream.Write either stores all cb bytes or throws, so cb is reported as the
            // count written.
            if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The COM seek origins 0, 1 and 2 (set, current, end) have the same values as
            // SeekOrigin Begin, Current and End, so the plain cast maps them.
            long position = base.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, position);
        }

        public void SetSize(long libNewSize)
        {
            base.SetLength(libNewSize);
        }

        /// <summary>
        /// CopyTo, Revert, the region locks and Clone throw NotSupportedException, which interop
        /// turns into a failing HRESULT for a native caller.
        /// </summary>
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// An in-memory stream has nothing to flush, so Commit succeeds without doing anything.
        /// </summary>
        public void Commit(int grfCommitFlags)
        {
        }

        public void Revert()
        {
            throw new NotSupportedException();
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only cbSize is filled in; every other STATSTG field, such as the name and the type,
        /// keeps its default value.
        /// </summary>
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
            pstatstg.cbSize = base.Length;
        }

        public void Clone(out IStream ppstm)
        {
            throw new NotSupportedException();
        }
    }
}
