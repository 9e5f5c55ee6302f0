/*
 * Holds the selected game server and the service endpoints built from it. A static table maps each
 * server type to a display name and a base address. SERVER_IP is read from that table once, when
 * the class is first initialized. Each endpoint property appends a fixed path to SERVER_IP every
 * time it is read, so assigning SERVER_IP later at runtime redirects every endpoint.
 */
using System.Collections.Generic;

public class ContentConfig
{
    public enum EPatchState
    {
        Release,
        Edit,
        Test
    }

    public enum EServerType
    {
        Internal,
        AmazonTest,
        AmazonLive
    }

    public class ServerList
    {
        public class ServerInfo
        {
            public string name { get; set; }
            public string address { get; set; }
        }

        /// <summary>
        /// Indexing this table with a server type that has no entry throws KeyNotFoundException, so
        /// each EServerType value needs an entry here.
        /// </summary>
        public static readonly Dictionary<EServerType, ServerInfo> data = new Dictionary<EServerType, ServerInfo>()
        {
            { 
                EServerType.Internal,
                new ServerInfo()
                {
                    name = "Dev Internal Server",
                    address = "https://internal.game-server.example:19000"
                }
            },

            { 
                EServerType.AmazonTest,
                new ServerInfo()
                {
                    name = "Amazon Test Server",
                    address = "https://test.game-server.example:19000"
                }
            },

            { 
                EServerType.AmazonLive,
                new ServerInfo()
                {
                    name = "Amazon Live Server",
                    address = "https://live.game-server.example:19000"
                }
            },
        };
    }

    /// <summary>
    /// This is a mutable static field rather than a constant, so the endpoint getters below use
    /// whatever value it holds at the moment they are read.
    /// </summary>
    public static string SERVER_IP = ServerList.data[EServerType.AmazonLive].address;
    /// <summary>
    /// Holds the enum's int value rather than the enum itself; Release is the first member, so this
    /// is 0.
    /// </summary>
    public static int PATCH_STATE = (int) EPatchState.Release;

    public static string PATCH_URL_PHP
    {
        get
        {
            // Rebuilt on every read: a SERVER_IP of "X" yields "X/D50/Service/PatchV2.php", and
            // the leading slash in the path is the only separator added.
            return SERVER_IP + "/D50/Service/PatchV2.php";
        }
    }

    public static string CHECK_PATCH_URL_PHP
    {
        get
        {
            return SERVER_IP + "/D50/Service/PatchCheck.php";
        }
    }

    public static string SYNC_URL_PHP
    {
        get
        {
            return SERVER_IP + "/D50/Service/Sync.php";
        }
    }

    public static string DATA_REQ_PHP
    {
        get
        {
            return SERVER_IP + "/D50/Service/Request.php";
        }
    }

    public static string DATA_VERIFY_PHP
    {
        get
        {
            return SERVER_IP + "/D50/Service/VerifyDetails.php";
        }
    }

    public static string ALLJSON_REQ_PHP
    {
        get
        {
            return SERVER_IP + "/D50/Service/RequestAllJsonV2.php";
        }
    }
}
