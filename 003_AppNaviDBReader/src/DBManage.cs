/*
 * Wraps one OLE DB connection to the AP.mdb Access database behind a lazily created singleton.
 * Initialize must run before the query methods: it creates the data adapter and opens the
 * connection, which OpenDB silently skips when the folder or file is missing or a connection
 * already exists. GetAllApps reads the AP table once and caches the rows, and GetContentsList
 * works only from that cache. Finialize closes the connection but keeps the cache.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.IO;
using System.Collections.Generic;

namespace AppNaviDBReader
{
    public class DBManage
    {
        private static object lockInstance = new object();
        private static DBManage _instance;
        private OleDbConnection _dbConnnection;
        private OleDbDataAdapter _oleAdapter;
        private List<DBAppInfo> _appList;

        public static DBManage Instance
        {
            get
            {
                // The outer test skips the lock once the instance exists; the inner test stops two
                // threads that both passed the outer one from each creating an instance.
                if (_instance == null)
                {
                    lock (lockInstance)
                    {
                        if (_instance == null)
                        {
                            _instance = new DBManage();
                        }
                    }
                }
                return (_instance);
            }
        }

        public void Initialize()
        {
            if (_oleAdapter == null)
            {
                _oleAdapter = new OleDbDataAdapter();
            }
            OpenDB(Constants.DB_FOLDER);
        }

        public void Finialize()
        {
            CloseDB();
        }

        public void OpenDB(string dbFolder)
        {
            try
            {
                if (string.IsNullOrEmpty(dbFolder))
                    return;

                if (!Directory.Exists(dbFolder))
                    return; 
                string dbPath = Path.Combine(dbFolder, Constants.DB_FILENAME);
                if (!File.Exists(dbPath))
                    return;

                // Returning here keeps the existing connection and its command, so CloseDB must
                // run first to reopen against another folder.
                if (_dbConnnection != null)
                    return;

                // "<Drive>:\Program Files (x86)\SoftNavi\AP.MDB"
                _dbConnnection = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbFolder + @"\\AP.MDB;"
                + @"Jet OLEDB:System Database=" + dbFolder + @"\\SoftUser;"
                + "User Id=" + Constants.DB_USER + ";"
                + "Password=" + Constants.DB_PASSWORD + ";");

                // Needs the adapter created by Initialize; calling OpenDB directly before that
                // throws here, and the catch below leaves the connection null.
                _oleAdapter.SelectCommand = new OleDbCommand();
                _oleAdapter.SelectCommand.Connection = _dbConnnection;
                _dbConnnection.Open();
            }
            catch (Exception)
            {
                // Any failure, including a failed Open, leaves the connection null, so GetAllApps
                // later returns an empty list instead of querying.
                if (_dbConnnection != null)
                {
                    _dbConnnection.Close();
                    _dbConnnection = null;
                }
            }
        }

        public void CloseDB()
        {
            if (_dbConnnection != null)
            {
                _dbConnnection.Close();
                _dbConnnection = null;
            }
        }

        public List<string> GetAllApps()
        {
            List<string> APPList= new List<string>();

            if (_dbConnnection == null)
            {
                return APPList;
            }

            DataSet ds = new DataSet();

            // Rows are read only while _appList is null; later calls return the names kept there.
            if (_appList == null)
            {
                _appList = new List<DBAppInfo>();

                _oleAdapter.SelectCommand.CommandText = "SELECT * FROM AP";
                _oleAdapter.Fill(ds);
                if (ds.Tables.Count > 0)
                {

                    int nAppCount = ds.Tables[0].Rows.Count;

                    if (nAppCount > 0)
                    {

                        for (int i = 0; i < nAppCount; ++i)
                        {

                            // ToString turns a DBNull value into an empty name rather than
                            // skipping the row.
                            string appName = ds.Tables[0].Rows[i]["APNAME"].ToString();

                            _appList.Add(new DBAppInfo { AppName = appName });

                        }
                    }
                }
            }
            _appList.ForEach(app => APPList.Add(app.AppName));
            return APPList;
        }

        public List<string> GetContentsList()
        {
            List<string> list = new List<string>();
            if (_appList == null)
            {
                return list;
            }

            foreach (DBAppInfo app in _appList)
            {
                // Keeps the first occurrence of each GuidePath in cache order, comparing
                // case-sensitively. Because GetAllApps sets only AppName, every GuidePath is null,
                // so a non-empty cache yields a single null entry.
                bool matched = false;
                list.ForEach(delegate (string o) {
                    if (String.Compare(o, app.GuidePath) == 0)
                    {
                        matched = true;
                    }
                });
                if (!matched)
                {
                    list.Add(app.GuidePath);
                }
            }
            return list;
        }
    }
}
