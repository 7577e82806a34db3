/*
 * Wraps the Windows netapi32 functions that browse servers on the network and send messages. Each
 * list method calls NetServerEnum at information level 101 with a server-type filter, reads the
 * returned unmanaged buffer as a packed array of SERVER_INFO_101 records, copies every record into
 * an ArrayList and frees the buffer with NetApiBufferFree. GetSQLServerNamesList turns the
 * SQL-server list into a name array headed by "(local)", and NetMessageSend forwards to
 * NetMessageBufferSend with the length converted to bytes.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;
using System.Collections;

namespace PriraTec.SQL_Sourcery
{
    // This is the PInvoke class that gets information about the network and the servers that are available
    public class NetApi32
    {
        /// <summary>
        /// Win32 status codes compared with NetServerEnum's return value; 234 means the call
        /// succeeded but more entries remain.
        /// </summary>
        public const uint ERROR_SUCCESS = 0;
        public const uint ERROR_MORE_DATA = 234;

        #region Enumerations 
        /// <summary>
        /// Values that sv101_platform_id can hold in a returned SERVER_INFO_101.
        /// </summary>
        public enum PLATFORM_ID : int
        {
            PLATFORM_ID_DOS = 300,
            PLATFORM_ID_OS2 = 400,
            PLATFORM_ID_NT = 500,
            PLATFORM_ID_OSF = 600,
            PLATFORM_ID_VMS = 700
        }
        /// <summary>
        /// Bit flags for NetServerEnum's servertype filter and for sv101_type; they combine with |,
        /// and SV_TYPE_ALL sets every bit so any server matches.
        /// </summary>
        public enum SV_101_TYPES : uint
        {
            SV_TYPE_WORKSTATION = 0x00000001,
            SV_TYPE_SERVER = 0x00000002,
            SV_TYPE_SQLSERVER = 0x00000004,
            SV_TYPE_DOMAIN_CTRL = 0x00000008,
            SV_TYPE_DOMAIN_BAKCTRL = 0x00000010,
            SV_TYPE_TIME_SOURCE = 0x00000020,
            SV_TYPE_AFP = 0x00000040,
            SV_TYPE_NOVELL = 0x00000080,
            SV_TYPE_DOMAIN_MEMBER = 0x00000100,
            SV_TYPE_PRINTQ_SERVER = 0x00000200,
            SV_TYPE_DIALIN_SERVER = 0x00000400,
            SV_TYPE_XENIX_SERVER = 0x00000800,
            SV_TYPE_SERVER_UNIX = SV_TYPE_XENIX_SERVER,
            SV_TYPE_NT = 0x00001000,
            SV_TYPE_WFW = 0x00002000,
            SV_TYPE_SERVER_MFPN = 0x00004000,
            SV_TYPE_SERVER_NT = 0x00008000,
            SV_TYPE_POTENTIAL_BROWSER = 0x00010000,
            SV_TYPE_BACKUP_BROWSER = 0x00020000,
            SV_TYPE_MASTER_BROWSER = 0x00040000,
            SV_TYPE_DOMAIN_MASTER = 0x00080000,
            SV_TYPE_SERVER_OSF = 0x00100000,
            SV_TYPE_SERVER_VMS = 0x00200000,
            SV_TYPE_WINDOWS = 0x00400000,
            SV_TYPE_DFS = 0x00800000,
            SV_TYPE_CLUSTER_NT = 0x01000000,
            SV_TYPE_TERMINALSERVER = 0x02000000,
            SV_TYPE_CLUSTER_VS_NT = 0x04000000,
            SV_TYPE_DCE = 0x10000000,
            SV_TYPE_ALTERNATE_XPORT = 0x20000000,
            SV_TYPE_LOCAL_LIST_ONLY = 0x40000000,
            SV_TYPE_DOMAIN_ENUM = 0x80000000,
            SV_TYPE_ALL = 0xFFFFFFFF
        }
        #endregion

        #region Structures
        /// <summary>
        /// Field order and sizes mirror the native level-101 record so PtrToStructure can read it
        /// straight from the buffer. Marshalling copies the two LPWStr pointers into managed
        /// strings, so the records stay valid after the buffer is freed.
        /// </summary>
        public struct SERVER_INFO_101
        {
            [ MarshalAs( UnmanagedType.U4 ) ]
            public UInt32 sv101_platform_id;
            [ MarshalAs( UnmanagedType.LPWStr ) ]
            public String sv101_name;
            [ MarshalAs( UnmanagedType.U4 ) ]
            public UInt32 sv101_version_major;
            [ MarshalAs( UnmanagedType.U4 ) ]
            public UInt32 sv101_version_minor;
            [ MarshalAs( UnmanagedType.U4 ) ]
            public UInt32 sv101_type;
            [ MarshalAs( UnmanagedType.LPWStr ) ]
            public String sv101_comment;
        }
        #endregion

        #region External PInvoke methods
        /// <summary>
        /// Releases a buffer that NetServerEnum allocated; each list method calls it once per
        /// enumeration call.
        /// </summary>
        [DllImport( "netapi32.dll", EntryPoint = "NetApiBufferFree" )]
        public static extern
          Int32
          NetApiBufferFree( IntPtr buffer );

        /// <summary>
        /// Allocates bufptr itself and fills entriesread and totalentries; resume_handle carries
        /// the position between successive calls.
        /// </summary>
        [DllImport( "netapi32.dll", EntryPoint = "NetServerEnum" )]
        public static extern
          Int32
          NetServerEnum(
            [ MarshalAs( UnmanagedType.LPWStr ) ] String servername,
            Int32 level,
            out IntPtr bufptr,
            Int32 prefmaxlen,
            ref Int32 entriesread,
            ref Int32 totalentries,
            SV_101_TYPES servertype,
            [ MarshalAs( UnmanagedType.LPWStr ) ] String domain,
            ref Int32 resume_handle
            );

        /// <summary>
        /// Private, so it is reached through NetMessageSend, whose last argument becomes buflen, a
        /// byte count.
        /// </summary>
        [DllImport("Netapi32", EntryPoint = "NetMessageBufferSend",
        CharSet = CharSet.Unicode)]
        static extern int NetMessageBufferSend(
        [MarshalAs(UnmanagedType.LPWStr)]string servername,
        [MarshalAs(UnmanagedType.LPWStr)]string msgname,
        [MarshalAs(UnmanagedType.LPWStr)]string fromname,
        [MarshalAs(UnmanagedType.LPWStr)]string buf,
        Int32 buflen
        );
        #endregion

        #region Public methods
        /// <summary>
        /// list all the local servers
        /// </summary>
        public static ArrayList GetLocalServerList()
        {
            // The same enumeration as GetServerList, with the filter fixed to every kind of
            // server.
            SV_101_TYPES sv_type = SV_101_TYPES.SV_TYPE_ALL;

            Int32 entriesread = 0;
            Int32 totalentries = 0;
            Int32 resumeHandle = 0;

            ArrayList serverInfo = new ArrayList();

            IntPtr buffptr;
            bool isDone;
            NetApi32.SERVER_INFO_101 pInfo;
            Int32 lRetVal;
            Int64 dwOffset;
            Int32 dwIndex;
            

            do
            {

                buffptr = new IntPtr();
                // A null server means the local computer, 101 selects SERVER_INFO_101 records, -1
                // lets the API allocate as much as the whole result needs, and a null domain means
                // the primary domain.
                lRetVal = NetApi32.NetServerEnum( null, 101, out buffptr, -1,
                    ref entriesread, ref totalentries, sv_type,null, ref resumeHandle );
                // The pass counts as finished only when the call failed with a code other than
                // ERROR_MORE_DATA and returned no entries; any other outcome reads the buffer.
                isDone = ( (lRetVal != NetApi32.ERROR_SUCCESS) && (lRetVal != NetApi32.ERROR_MORE_DATA) && (entriesread <= 0) );

                if ( !isDone )
                {
                    // Steps through the buffer by the marshalled record size. With 40-byte records
                    // in a 64-bit process the third record starts 80 bytes past the buffer start;
                    // in a 32-bit process records are 24 bytes.
                    dwOffset = buffptr.ToInt64();
                    for ( dwIndex = 0; dwIndex < entriesread; dwIndex++ )
                    {
                        pInfo = (NetApi32.SERVER_INFO_101)Marshal.PtrToStructure( new IntPtr( dwOffset ), typeof( NetApi32.SERVER_INFO_101 ) );
                        dwOffset += Marshal.SizeOf( pInfo );
                        serverInfo.Add( pInfo );
                    }
                }

                // Freed on every pass once the records are copied, failed passes included.
                NetApi32.NetApiBufferFree( buffptr );
                


                // Loops again only while some entries were read and fewer than the total; e.g. 12
                // read of 12 ends the loop, and 0 read also ends it.
                isDone = ( entriesread < totalentries && entriesread != 0 );
            } while ( isDone );

            return serverInfo;
        }

        /// <summary>
        /// List all the SQL servers
        /// </summary>
        public static ArrayList GetSQLServerList()
        {
            // Identical to GetLocalServerList except that only machines announcing
            // SV_TYPE_SQLSERVER are requested.
            SV_101_TYPES sv_type = SV_101_TYPES.SV_TYPE_SQLSERVER;

            Int32 entriesread = 0;
            Int32 totalentries = 0;
            Int32 resumeHandle = 0;

            ArrayList serverInfo = new ArrayList();

            IntPtr buffptr;
            bool isDone;
            NetApi32.SERVER_INFO_101 pInfo;
            Int32 lRetVal;
            Int64 dwOffset;
            Int32 dwIndex;
            

            do
            {

                buffptr = new IntPtr();
                lRetVal = NetApi32.NetServerEnum( null, 101, out buffptr, -1,
                    ref entriesread, ref totalentries, sv_type,null, ref resumeHandle );
                isDone = ( (lRetVal != NetApi32.ERROR_SUCCESS) && (lRetVal != NetApi32.ERROR_MORE_DATA) && (entriesread <= 0) );

                if ( !isDone )
                {
                    dwOffset = buffptr.ToInt64();
                    for ( dwIndex = 0; dwIndex < entriesread; dwIndex++ )
                    {
                        pInfo = (NetApi32.SERVER_INFO_101)Marshal.PtrToStructure( new IntPtr( dwOffset ), typeof( NetApi32.SERVER_INFO_101 ) );
                        dwOffset += Marshal.SizeOf( pInfo );
                        serverInfo.Add( pInfo );
                    }
                }

                NetApi32.NetApiBufferFree( buffptr );
                

                isDone = ( entriesread < totalentries && entriesread != 0 );
            } while ( isDone );

            return serverInfo;
        }

        /// <summary>
        /// List all the SQL Servers
        /// </summary>
        public static String[] GetSQLServerNamesList()
        {
            ArrayList serverInfo = GetSQLServerList();
            // The list always starts with "(local)". Each name is appended after a '|' and the
            // string is split again, e.g. servers A and B give { "(local)", "A", "B" }, and no
            // servers give { "(local)" }.
            String servers = "(local)";

            for ( int i = 0; i < serverInfo.Count; i++ )
            {
                servers += ( "|" + ( (NetApi32.SERVER_INFO_101) serverInfo[i] ).sv101_name );
            }

            return servers.Split( "|".ToCharArray() );
        }

        /// <summary>
        /// General form of the two methods above, where the caller picks the flags, e.g.
        /// SV_TYPE_SQLSERVER | SV_TYPE_NT.
        /// </summary>
        public static ArrayList GetServerList(SV_101_TYPES ServerType)
        {
            

            Int32 entriesread = 0;
            Int32 totalentries = 0;
            Int32 resumeHandle = 0;

            ArrayList serverInfo = new ArrayList();

            IntPtr buffptr;
            bool isDone;
            NetApi32.SERVER_INFO_101 pInfo;
            Int32 lRetVal;
            Int64 dwOffset;
            Int32 dwIndex;


            do
            {

                buffptr = new IntPtr();
                lRetVal = NetApi32.NetServerEnum(null, 101, out buffptr, -1,
                    ref entriesread, ref totalentries, ServerType, null, ref resumeHandle);
                isDone = ((lRetVal != NetApi32.ERROR_SUCCESS) && (lRetVal != NetApi32.ERROR_MORE_DATA) && (entriesread <= 0));

                if (!isDone)
                {
                    dwOffset = buffptr.ToInt64();
                    for (dwIndex = 0; dwIndex < entriesread; dwIndex++)
                    {
                        pInfo = (NetApi32.SERVER_INFO_101)Marshal.PtrToStructure(new IntPtr(dwOffset), typeof(NetApi32.SERVER_INFO_101));
                        dwOffset += Marshal.SizeOf(pInfo);
                        serverInfo.Add(pInfo);
                    }
                }

                NetApi32.NetApiBufferFree(buffptr);


                isDone = (entriesread < totalentries && entriesread != 0);
            } while (isDone);

            return serverInfo;
        }
        public static int NetMessageSend(string serverName, string messageName,
string fromName, string strMsgBuffer, int iMsgBufferLen)
        {
            // buflen is in bytes and the string is marshalled as UTF-16, two bytes per character,
            // so a 5-character message passes 10. The result is the API's status code, 0 on
            // success.
            return NetMessageBufferSend(
            serverName,
            messageName,
            fromName,
            strMsgBuffer,
            iMsgBufferLen * 2);
        }
        #endregion
    }
}
