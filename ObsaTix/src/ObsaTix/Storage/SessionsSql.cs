/*
 * Stores one sessions row per tag and start time in the shared evbedor database, holding the raw
 * configuration and version blobs rather than decoded fields. Every read rebuilds sessions by
 * decoding those blobs. GetOrCreate finds a row by tag id and start epoch and inserts one when
 * none matches. Removals keep MeasurementsSql in step: removing a single session, a whole tag or
 * the full table also clears the matching measurement rows.
 */
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using System;
using System.Collections.Generic;
using ObsaTix.Protocol;

namespace ObsaTix.Storage
{
    public class SessionsSql : SQLiteOpenHelper
    {
        private const int DATABASE_VERSION = 2;
        private const string DATABASE_NAME = "evbedor";
        private const string TABLE_NAME = "sessions";

        private const string KEY_ID = "id";
        private const string KEY_TAG_ID = "tagId";
        private const string KEY_DATE = "date";
        private const string KEY_CONF_DATA = "confData";
        private const string KEY_VERSION_DATA = "versionData";

        public SessionsSql(Context context) : base(context, DATABASE_NAME, null, DATABASE_VERSION)
        {
        }

        /// <summary>
        /// Android calls this only when the shared file is first created, and that call may go to
        /// the measurements helper instead. For this reason CreateNew and the remove paths call
        /// CreateTable themselves.
        /// </summary>
        public override void OnCreate(SQLiteDatabase db)
        {
            LogConf.LogSql.V("Sessions OnCreate " + db.Path);
            CreateTable(db);
        }

        internal Session GetLast(string tagId)
        {
            var all = GetAll(tagId);
            // GetAll sorts newest start time first within a tag, so index 0 is the latest session.
            return all.Count == 0 ? null : all[0];
        }

        private void CreateTable(SQLiteDatabase db)
        {
            var sql = "CREATE TABLE IF NOT EXISTS " +
                TABLE_NAME +
                "(" +
                    KEY_ID + " INTEGER PRIMARY KEY,"+
                    KEY_DATE + " INTEGER," +
                    KEY_CONF_DATA + " BLOB," +
                    KEY_VERSION_DATA + " BLOB" +
                    "," +KEY_TAG_ID + " TEXT" +
                ")";
            try
            {
                db.ExecSQL(sql);
            } catch (Exception e)
            {
                LogConf.LogSql.E("Sessions Error creating table: "+sql+" "+e);
            }
        }

        /// <summary>
        /// Deletes the session row, then every measurement row stored under its id.
        /// </summary>
        internal void Remove(int sessionId)
        {
            WritableDatabase.Delete(TABLE_NAME, KEY_ID + " = ?", new string[] { sessionId.ToString() });
            Data.MeasurementsSql.RemoveAllFromSession(sessionId);
        }

        public List<Session> GetAll(string id)
        {
            // Sorts by tag id, then by date (the start epoch) descending. The tag id is bound as a
            // parameter and the filter is left out when the id is null.
            string selectQuery = "SELECT * FROM sessions" + (id == null ? "" : " WHERE tagId = ?") + " ORDER BY tagId ASC, date DESC";

            var data = new List<Session>();
            var db = ReadableDatabase;
            try
            {
                using (var cursor = db.RawQuery(selectQuery, id == null ? null : new string[] { id }))
                {
                    int tagIdIndex = cursor.GetColumnIndex(KEY_TAG_ID);
                    int keyIndex = cursor.GetColumnIndex(KEY_ID);
                    int versionIndex = cursor.GetColumnIndex(KEY_VERSION_DATA);
                    int confIndex = cursor.GetColumnIndex(KEY_CONF_DATA);
                    if (cursor.MoveToFirst())
                    {
                        do
                        {
                            var tagId = cursor.GetString(tagIdIndex);
                            var sessionId = cursor.GetInt(keyIndex);
                            byte[] versionData = cursor.GetBlob(versionIndex);
                            byte[] confData = cursor.GetBlob(confIndex);
                            // Each row is decoded through the Session constructor. A decoding
                            // exception ends the loop, and the sessions already read are still
                            // returned.
                            data.Add(new Session(tagId, sessionId, confData, versionData));
                        } while (cursor.MoveToNext());
                    }
                }
            }
            catch (Exception e)
            {
                LogConf.LogSql.E("Sessions Error while query: " + selectQuery+" "+e);
            }
            LogConf.LogSql.V("Received " + data.Count + " sessions. Sql: " + selectQuery);

            return data;
        }

        internal void UpdateConf(Session session, byte[] confData)
        {
            // Only the configuration blob changes. The date column keeps the start epoch stored at
            // creation, which is the value GetOrCreate matches against.
            WritableDatabase.ExecSQL("UPDATE " + TABLE_NAME + " SET " + KEY_CONF_DATA + " = ? WHERE " + KEY_ID + " = ?", new object[] { confData, session.SessionId });
        }

        public List<Session> GetAll()
        {
            return GetAll(null);
        }

        /// <summary>
        /// Decodes the version, then the configuration with the derived software version, to learn
        /// the start epoch. If a row with the same tag and date exists, it returns a Session built
        /// from the new blobs under the existing id, without updating the stored blobs. Otherwise
        /// CreateNew inserts a row and calls back here to read the new id. Any exception returns
        /// null.
        /// </summary>
        public Session GetOrCreate(string tagId, byte[] confData, byte[] versionData)
        {
            GetVersionResponse version = (GetVersionResponse)Response.Decode(versionData, Message.SwVersion.UNKNOWN, Message.HwVersion.MRA2);
            var startEpoch = ((GetConfigResponse)Response.Decode(confData, Message.SwVersion.GetEnum(version.GetSwMajor()), Message.HwVersion.MRA2)).GetStartTime();

            var db = this.ReadableDatabase;
            var selectQuery = string.Format("SELECT * FROM {0} WHERE {1}= ? and {2}={3}", TABLE_NAME, KEY_TAG_ID, KEY_DATE, startEpoch);
            try
            {
                // A null tag id is bound as an empty string.
                using (var cursor = db.RawQuery(selectQuery, new string[] { tagId ?? "" }))
                {
                    int keyIndex = cursor.GetColumnIndex(KEY_ID);

                    if (cursor.MoveToFirst())
                    {
                        int id = cursor.GetInt(keyIndex);
                        LogConf.LogSql.V("GetOrCreate " + selectQuery + " Found " + id);
                        return new Session(tagId, id, confData, versionData);
                    }
                }
                return CreateNew(tagId, confData, versionData, startEpoch);
            }
            catch (Exception e)
            {
                LogConf.LogSql.E("GetOrCreate Error while query: " + selectQuery+" "+e);
            }

            return null;
        }

        private Session CreateNew(string tagId, byte[] confData, byte[] versionData, int startEpoch)
        {
            var db = this.WritableDatabase;
            // The table may not exist yet if the measurements helper created the shared file.
            CreateTable(db);

            try
            {
                var values = new ContentValues();
                values.Put(KEY_TAG_ID, tagId);
                values.Put(KEY_DATE, startEpoch);
                values.Put(KEY_CONF_DATA, confData);
                values.Put(KEY_VERSION_DATA, versionData);
                db.Insert(TABLE_NAME, null, values);
                LogConf.LogSql.D("CreateNew session with id: " + tagId + " start: " + startEpoch);

                // Looking the row up again returns the Session with the id assigned by the insert.
                return GetOrCreate(tagId, confData, versionData);
            }
            catch (Exception e)
            {
                LogConf.LogSql.E("CreateNew Error " + e);

                return null;
            }
        }

        public void RemoveAllFromTag(string tagId)
        {
            var db = this.WritableDatabase;
            LogConf.LogSql.V("Sessions RemoveAllFromTag(" + tagId + ")");
            CreateTable(this.WritableDatabase);
            // Measurements are deleted first because their delete selects session ids from this
            // table's rows for the tag.
            Data.MeasurementsSql.RemoveAllFromTag(tagId);
            db.Delete(TABLE_NAME, KEY_TAG_ID + " = ?", new string[] { tagId });
        }

        public void RemoveAll()
        {
            var db = this.WritableDatabase;
            LogConf.LogSql.V("Sessions RemoveAll");
            try
            {
                db.ExecSQL("DROP TABLE IF EXISTS " + TABLE_NAME);
            }
            catch (Exception e)
            {
                LogConf.LogSql.E("Sessions Error dropping table " + e);
            }
            CreateTable(this.WritableDatabase);
            // Measurements are cleared after the sessions, so no stored blob is left without its
            // session.
            Data.MeasurementsSql.RemoveAll();
        }

        /// <summary>
        /// Drops only the sessions table and rebuilds it empty.
        /// </summary>
        public override void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion)
        {
            LogConf.LogSql.V("Sessions OnUpgrade " + db.Path + " from "+oldVersion+" to "+newVersion);
            try
            {
                db.ExecSQL("DROP TABLE IF EXISTS " + TABLE_NAME);
            }
            catch (Exception e)
            {
                LogConf.LogSql.E("Sessions Error dropping table " + e);
            }

            OnCreate(db);
        }
    }
}
