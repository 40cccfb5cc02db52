/*
 * Numeric codes for logged failures, grouped by thousands per area. Client exceptions are in the
 * 2000s, HTTP request and response errors in the 10000s, login checks in the 12000s, heartbeat in
 * the 13000s and entrance selection in the 14000s. Driver and command codes sit near 1000, and
 * server transport and path finding in the 20000s. Within a group, codes mostly step by 10.
 */
namespace GalvaTor.Log
{
    public static class ERROR_CODE
    {
        /// <summary>
        /// Client run-state exceptions take 2000, 2010 and 2020. The next free code in this group
        /// is 2030.
        /// </summary>
        public const int WIN_EXC_OPEN_FIRST_RUNNING = 2000;
        public const int WIN_EXC_RUNNING_INIT = 2010;        
        public const int WIN_EXC_SPEED_START = 2020;

        //
        // Http Request Failed
        //
        public const int WIN_WEB_NAME_RESOLUTION_FAIURE = 10000;
        /// <summary>
        /// Request failures run from 10000 to 10070 in steps of 10, one code per kind of transport
        /// failure.
        /// </summary>
        public const int WIN_WEB_CONNECT_FAILUER = 10010;
        public const int WIN_WEB_RECEIVE_FAILURE = 10020;
        public const int WIN_WEB_SEND_FAILURE = 10030;
        public const int WIN_WEB_PROTOCOL_ERROR = 10040;
        public const int WIN_WEB_CONNECTTION_CLOSED = 10050;
        public const int WIN_WEB_SERVER_PROTOCOLVIOLATION = 10060;
        public const int WIN_WEB_TIMEOUT = 10070;

        //
        // Http Response Failed
        //
        public const int WIN_WEB_RESV_NOT_JSON = 10080;
        /// <summary>
        /// Response-side failures continue the same sequence at 10080 and 10090, before the
        /// ParseData and nonzero-code entries.
        /// </summary>
        public const int WIN_WEB_UNKNOWERROR = 10090;

        //
        // function ParseData return bool!
        // true or false !
        //
        public const int WIN_WEB_RETURN_VALUE_ERROR = 10100;

        //
        // When Http Response Code is not 0
        //
        public const int WIN_WEB_RESV_CODE_NOT_ZERO = 10110;

        //
        //
        // Login Related
        //
        public const int WIN_LOGIN_EMPTY_UID = 12000;
        /// <summary>
        /// Login field checks step from 12000 to 12050, one code per empty field.
        /// </summary>
        public const int WIN_LOGIN_EMPTY_EXPIRE_DATE = 12010;
        public const int WIN_LOGIN_EMPTY_PACKAGE_NAME = 12020;
        public const int WIN_LOGIN_EMPTY_NICK_NAME = 12030;
        public const int WIN_LOGIN_EMPTY_LOG_MODE = 12040;
        public const int WIN_LOGIN_EMPTY_LOW_SPEED = 12050;
        
        //
        // Session Heartbreat        
        //
        public const int WIN_HEARTBEAT_EMPTY_EXPIRE_DATE = 13000;
        /// <summary>
        /// Heartbeat empty-field codes run from 13000 to 13040.
        /// </summary>
        public const int WIN_HEARTBEAT_EMPTY_PACKAGE_NAME = 13010;
        public const int WIN_HEARTBEAT_EMPTY_LOW_SPEED = 13020;
        public const int WIN_HEARTBEAT_EMPTY_UP_STREAM_LINIT = 13030;
        public const int WIN_HEARTBEAT_EMPTY_DOWN_STREAM_LINIT = 13040;

        //
        // Session selectEntrance
        //
        public const int WIN_RULE_EMPTY_FLOWID             = 14000;
        /// <summary>
        /// Entrance and rule checks cover 14000 to 14060.
        /// </summary>
        public const int WIN_RULE_EMPTY_ENTRANCE           = 14010;
        public const int WIN_RULE_EMPTY_RULES              = 14020;
        public const int WIN_RULE_NO_USED_ENTRANCE         = 14030;
        public const int WIN_RULE_FLOW_GROUP_EMPTY         = 14040;
        public const int WIN_RULE_FLOW_GROUP_ENTRANCE_EMPTY= 14050;
        public const int WIN_RULE_FLOW_GROUP_EXITS_EMPTY   = 14060;        

        /// <summary>
        /// Driver codes are numerically the lowest group even though they are declared last. 1010
        /// is not assigned.
        /// </summary>
        public const int WIN_EXC_INSERT_DRIVER = 1000;
        public const int WIN_EXC_OPENDRIVER = 1020;
        public const int WIN_EXC_INSERTDIRIVER_AGAIN = 1030;
        public const int WIN_DRIVER_INSERT_FAILED = 1040;
        public const int WIN_EXC_DRIVER_GETPACKET = 1050;

        public const int WIN_EXC_CMD = 1060;

        /// <summary>
        /// Server-side UDP, TCP and path-finding errors run from 20000 to 20120 in steps of 10.
        /// </summary>
        public const int WIN_SERVER_ENTRANCE_FALIED_AND_FIND_PATH = 20000;
        public const int WIN_SERVER_UDP_CONNECT_WRITE_EXC = 20010;
        public const int WIN_SERVER_UDP_READ_PACKET_ERROR = 20020;
        public const int WIN_SERVER_UDP_CHECKSUM_ERROR = 20030;
        public const int WIN_SERVER_UDP_CONNECT_READ_EXC = 20040;
        public const int WIN_SERVER_TCP_WRITE_EXC = 20050;
        public const int WIN_SERVER_TCP_READ_EXC = 20060;
        public const int WIN_SERVER_NEW_TCP_CONNECT_EXC = 20070;
        public const int WIN_SERVER_FIND_PATH_TOKEN_ERROR = 20080;
        public const int WIN_SERVER_FIND_PATH_TIMEOUT = 20090;
        public const int WIN_SERVER_FIND_PATH_FAILED = 20100;
        public const int WIN_SERVER_FIND_PATH_EXC = 20110;
        public const int WIN_SERVER_SELECT_ENTRANCE_PORT_FAILED = 20120;
    }
}
