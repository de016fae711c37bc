/*
 * Holds plain row and result objects that have public fields only, so whatever code fills or reads
 * them decides what each field holds. Nothing here touches a database or shares state between
 * instances. The only behaviour is that the company lists, the child list of MediaItemInfo and the
 * two option buffers are created up front, so callers can add to them or index into them without a
 * null check.
 */
using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// Rows of the tables of the everyWhere database, filled column by column by TVToolsEveryWhereDatabase.
    /// </summary>
    public class TVToolsResponseComputersEVW
    {
        public int counterID;
        public string PCName;
        public string machineCode;
        public int type;
        public int company_ID;
        public string Description;
        public int MaintenanceType;
        public string MaintenanceLogin;
        public string MaintenancePassword;
        public string MaintenanceName;
        public string S1, S2, S3, S4, S5, S6;
        public int level;
    }

    /// <summary>
    /// The three lists start empty rather than null. Nothing here keeps their lengths equal, so
    /// reading them by a shared index relies on the filler adding to each list in step.
    /// </summary>
    public class TVToolsResponseGetCompaniesEVW
    {
        public string error;
        public List<int> id = new List<int>();
        public List<int> master = new List<int>();
        public List<string> name = new List<string>();
    }

    public class TVToolsResponseCustomerEVW
    {
        public int counter;
        public int Title;
        public string FirstName, LastName, Address1, Address2, Town, Zip, State;
        public int Country, Language, Location, Tariff, Status;
        public string PIN;
        /// <summary>
        /// These dates are nullable, so a missing start or end can stay null. The non-nullable
        /// DateTime fields elsewhere in this file read as DateTime.MinValue when never set.
        /// </summary>
        public DateTime? RightStart;
        public DateTime? RightEnd;
        public string LocationName, TariffName;
        public int customerGroup;
        public string customerGroupName;
        public int company;
        public string companyName;
        public int kodiLanguage;
    }

    public class TVToolsResponseMediasIEVW
    {
        public int compteur;
        public int idTVT;
        public string Title;
        public string filename;
        public DateTime? startD;
        public DateTime? endD;
        public int maxCount;
        public string param1, param2, param3, param4;
    }

    /// <summary>
    /// MediasInfo has the layout of MediasI.
    /// </summary>
    public class TVToolsResponseMediasInfoEVW : TVToolsResponseMediasIEVW
    {
    }

    public class TVToolsResponseSubMediasIEVW
    {
        public int compteur;
        public int idMediasI;
        public int idComputer;
        public DateTime startD;
        public int maxCount;
    }

    public class besatResult
    {
        public int idME, nbreP, nbreR;
    }

    public class TVTOptionsEVW
    {
        public string tvtoolsLocalDir;
        public int optionsNumber;
        public string[] bufSX;
        public int[] bufVX;

        /// <summary>
        /// Both buffers get optionsNumber slots, so valid indexes run from 0 to 29. Changing
        /// optionsNumber afterwards does not resize the arrays.
        /// </summary>
        public TVTOptionsEVW()
        {
            optionsNumber = 30;
            bufSX = new string[optionsNumber];
            bufVX = new int[optionsNumber];
        }
    }

    public class mapBoxItem
    {
        public int counter, type;
        public string param1, param2, param3, param4;
        public DateTime asked, last;
    }

    /// <summary>
    /// This class repeats the fields of mapBoxItem instead of inheriting them, so an instance
    /// cannot be passed where a mapBoxItem is expected.
    /// </summary>
    public class mapBoxMTItem
    {
        public int counter, type;
        public string param1, param2, param3, param4;
        public DateTime asked, last;
        public int authorized, refreshEvery, maxCallsPerDay;
        public int iparam1, iparam2, iparam3, iparam4;
    }

    public class statsMDB
    {
        public int counter, mdbId;
        public string mdbName;
        public int mdbRecordId;
        public string Title;
        public DateTime lastModified;
    }

    public class statsMDBSub
    {
        public int counter, statsMDBId, idComputer;
        public DateTime startD;
        public int version;
    }

    public class statsDiffs
    {
        public int counter, diffId, mdbId, mdbType;
        public DateTime lastModified;
    }

    public class RefreshToken
    {
        public int Id;
        public string Token;
        public int UserId;
        public string Username;
        public DateTime IssuedAt, ExpiresAt;
        public bool IsRevoked;
        public string DeviceInfo, IpAddress, JwtId;
    }

    public class PlayerPCState
    {
        public int id, delay;
        public string state, stateE, stateD, mess;
    }

    public class MediaItemInfo
    {
        public int Compteur, Type, Level;
        public string Name, Title;
        public int DirType;
        /// <summary>
        /// Children starts empty, so a tree of items can be walked recursively without null checks;
        /// a leaf simply has no children.
        /// </summary>
        public List<MediaItemInfo> Children = new List<MediaItemInfo>();
    }
}
