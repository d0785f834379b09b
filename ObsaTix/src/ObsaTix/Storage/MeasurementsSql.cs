/*
 * Keeps raw measurement response blobs in a measurements table, one row per session and offset,
 * and turns them back into timestamped temperature values on read. Writes arrive through
 * Session.AddMeasurements. Reads decode each blob with the owning session's software and hardware
 * version, then place each sample in time using the session's start epoch, interval and correction
 * factor. The table lives in the same evbedor database file as the sessions table of SessionsSql,
 * and tag-wide deletes reach into that table. When settings turn off measurement storage, writes
 * are skipped and reads return an empty list.
 */
using System.Collections.Generic;
using Android.Database;
using Android.Content;
using Android.Database.Sqlite;
using System;
using ObsaTix.Protocol;

namespace ObsaTix.Storage
{
    /// <summary>
    /// The database file and version are shared with SessionsSql, so Android runs OnCreate only for
    /// whichever helper opens the file first. That is why the write paths call CreateTable
    /// themselves before touching the table.
    /// </summary>
    public class MeasurementsSql : SQLiteOpenHelper
    {
        private const int DATABASE_VERSION = 2;
        private const string DATABASE_NAME = "evbedor";
        private const string TABLE_NAME = "measurements";

        private const string KEY_ID = "id";
        private const string KEY_SESSION_ID = "session";
        private const string KEY_OFFSET = "offset";
        private const string KEY_DATA = "data";

        public MeasurementsSql(Context context) : base(context, DATABASE_NAME, null, DATABASE_VERSION)
        {
        }

        public override void OnCreate(SQLiteDatabase db)
        {
            LogConf.LogSql.V("Measurements OnCreate " + db.Path);
            CreateTable(db);
        }

        internal List<EvbeDorTag.Measurement> GetAll()
        {
            var data = new List<EvbeDorTag.Measurement>();
            foreach (var session in Session.GetAll())
            {
                data.AddRange(GetMeasurements(session));
            }
            return data;
        }

        private void CreateTable(SQLiteDatabase db)
        {
            // The UNIQUE constraint with ON CONFLICT REPLACE makes a second insert for the same
            // session and offset overwrite the earlier row, so reading a block again does not
            // duplicate it.
            var sql = "CREATE TABLE IF NOT EXISTS " +
                TABLE_NAME +
                "(" +
                    KEY_ID + " INTEGER PRIMARY KEY,"+
                    KEY_SESSION_ID + " INTEGER," +
                    KEY_OFFSET + " INTEGER," +
                    KEY_DATA + " BLOB" +
                    ", UNIQUE (" + KEY_SESSION_ID + ", " + KEY_OFFSET + ") ON CONFLICT REPLACE" +
                ")";
            // Creation errors are only logged; a later statement against a missing table then
            // fails on its own.
            try
            {
                db.ExecSQL(sql);
            } catch (SQLException e)
            {
                LogConf.LogSql.E("Measurements Error creating table: "+sql+" "+e);
            }
        }

        internal void AddMeasurements(int sessionId, int offset, byte[] data)
        {
            // When Settings is null the comparison yields null, not false, so storing goes ahead
            // when no settings are loaded.
            if (EvbeDorApplication.Settings?.StoreMeasurements()==false)
            {
                return;
            }
            // A null or empty blob inserts nothing, so no row exists for that offset.
            if (data == null || data.Length==0)
            {
                return;
            }
            LogConf.LogSql.V("Started adding "+data.Length+" measurements from " + offset);
            var t0 = Java.Lang.JavaSystem.CurrentTimeMillis();
            var db = this.WritableDatabase;
            // Makes sure the table exists even when the sessions helper created the shared file.
            CreateTable(db);
            var t1 = Java.Lang.JavaSystem.CurrentTimeMillis();

            try
            {
                var values = new ContentValues();
                values.Put(KEY_SESSION_ID, sessionId);
                values.Put(KEY_OFFSET, offset);
                values.Put(KEY_DATA, data);
                // Insert failures are logged, not thrown, so the caller is not told whether the
                // row was written.
                db.Insert(TABLE_NAME, null, values);
            }
            catch (Exception e)
            {
                LogConf.LogSql.E("Measurements Error adding measurements " + e);
            }
            var t2 = Java.Lang.JavaSystem.CurrentTimeMillis();

            LogConf.LogSql.V("Finished adding " +data.Length+" measurements from "+offset+" in "+(t2-t0)+" ms. Tablecreation "+(t1-t0)+" ms");
            LogConf.LogStorage.DArr("Write at offset "+offset,data);
        }

        public List<EvbeDorTag.Measurement> GetMeasurements(Session session)
        {
            // Rows come back in ascending offset order, so the decoded measurements are
            // chronological within the session.
            var sql = "SELECT * FROM " + TABLE_NAME + " WHERE " + KEY_SESSION_ID+"= " + session.SessionId+" ORDER BY "+KEY_OFFSET + " ASC";
            return QueryMeasurements(session, sql);
        }

        /// <summary>
        /// Drops only this helper's table and rebuilds it empty, so every stored measurement is
        /// lost on a version change.
        /// </summary>
        public override void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion)
        {
            LogConf.LogSql.V("Measurements OnUpgrade " + db.Path + " from "+oldVersion+" to "+ newVersion);

            try
            {
                db.ExecSQL("DROP TABLE IF EXISTS " + TABLE_NAME);
            }
            catch (SQLException e)
            {
                LogConf.LogSql.E("Measurements Error dropping table " + e);
            }

            OnCreate(db);
        }

        /// <summary>
        /// Deletes every row of the session. Database errors are logged, not thrown.
        /// </summary>
        public void DeleteMeasurements(Session session)
        {
            var db = this.WritableDatabase;

            LogConf.LogSql.D("Measurements "+"DeleteMeasurements from session " + session.SessionId);
            try
            {
                db.Delete(TABLE_NAME, KEY_SESSION_ID + " = ?",
                        new string[] { session.SessionId.ToString() });
            }
            catch (SQLiteException e)
            {
                LogConf.LogSql.E("DeleteMeasurements error "+e);
            }
        }

        /// <summary>
        /// Builds measurements from the rows of the given query. An exception on any row stops the
        /// loop, but the rows decoded before it are still returned. If the table does not exist
        /// yet, the query throws, the error is logged, and an empty list comes back.
        /// </summary>
        private List<EvbeDorTag.Measurement> QueryMeasurements(Session session, string sql)
        {
            var t0 = Java.Lang.JavaSystem.CurrentTimeMillis();
            var data = new List<EvbeDorTag.Measurement>();
            if (EvbeDorApplication.Settings?.StoreMeasurements()==false)
            {
                return data;
            }
            var db = WritableDatabase;
            var t1 = t0;
            try
            {
                using (var cursor = db.RawQuery(sql, null))
                {
                    t1 = Java.Lang.JavaSystem.CurrentTimeMillis();
                    int dataIndex = cursor.GetColumnIndex(KEY_DATA);
                    int offsetIndex = cursor.GetColumnIndex(KEY_OFFSET);
                    if (cursor.MoveToFirst())
                    {
                        do
                        {
                            var buffer = cursor.GetBlob(dataIndex);
                            var offset = cursor.GetInt(offsetIndex);

                            // The cast throws if the blob decodes to another response type; the
                            // catch below handles it and ends the read.
                            GetMeasurementsResponse measurements =
                                (GetMeasurementsResponse)Response.Decode(buffer, session.SwVersion, session.HwVersion);

                            // The stored offset must match the offset inside the blob. A
                            // mismatched row is logged and its samples are left out.
                            if (offset == measurements.GetOffset())
                            {
                                LogConf.LogStorage.VArr("Read at offset " + offset, buffer);
                                var count = measurements.GetCount();
                                var temperatures = measurements.GetTemperatures();
                                long epoch = session.StartEpoch;
                                // An interval of 0 is raised to 1 second so the samples do not all
                                // share one timestamp.
                                var interval = Math.Max(1, session.GetConfigResponse.GetInterval());
                                var correction = session.GetConfigResponse.GetCorrectionFactor();
                                // This is the difference between local time and UTC in whole
                                // seconds, for example 7200 at UTC+2. It is added to each
                                // timestamp unless settings disable conversion, and it is kept
                                // when settings are null.
                                int localTimeOffset = (int)Math.Round(DateTime.Now.Subtract(DateTime.UtcNow).TotalSeconds);
                                if ((EvbeDorApplication.Settings)!=null && !EvbeDorApplication.Settings.ConvertTimestampsToLocal())
                                {
                                    localTimeOffset = 0;
                                }
                                for (int i = 0; i < count; i++)
                                {
                                    // Sample i of a block at offset o lies (o+i) intervals after
                                    // the start, and the correction factor scales only that
                                    // elapsed part. For example, epoch 1000, offset 10, i 2 and
                                    // interval 60 give 1720. With a factor of 1.01 the elapsed 720
                                    // s becomes 727.2, which yields 1727 before the local offset
                                    // is added.
                                    double time = epoch + (offset + i) * interval;
                                    long timeCorrected = (long)(epoch + ((time - epoch) * correction));
                                    float temperature = temperatures[i];
                                    data.Add(new EvbeDorTag.Measurement((int)timeCorrected + localTimeOffset, temperature));
                                }
                            }
                            else
                            {
                                LogConf.LogStorage.EArr("Read at offset mismatch " + offset + "!=" + measurements.GetOffset(), buffer);
                            }
                        } while (cursor.MoveToNext());
                    }
                }
            }
            catch (Exception e)
            {
                LogConf.LogSql.E("Measurements Error while query: " + sql+" "+e);
            }

            var t2 = Java.Lang.JavaSystem.CurrentTimeMillis();
            LogConf.LogSql.V("Received " + data.Count + " measurements in "+(t2-t0)+" ms. Query time "+(t1-t0)+" ms. Sql: " + sql);
            return data;
        }

        /// <summary>
        /// Drops and recreates the table, clearing every session's measurements at once.
        /// </summary>
        internal void RemoveAll()
        {
            var db = this.WritableDatabase;
            LogConf.LogSql.V("Measurements RemoveAll");
            try
            {
                db.ExecSQL("DROP TABLE IF EXISTS " + TABLE_NAME);
            }
            catch (Exception e)
            {
                LogConf.LogSql.E("Measurements Error dropping table " + e);
            }
            CreateTable(this.WritableDatabase);
        }

        /// <summary>
        /// Creates the table first so the delete cannot fail on a freshly created shared file.
        /// </summary>
        internal void RemoveAllFromSession(int sessionId)
        {
            var db = this.WritableDatabase;
            LogConf.LogSql.V("Measurements RemoveAllFromSession" + sessionId);
            CreateTable(this.WritableDatabase);
            db.Delete(TABLE_NAME, KEY_SESSION_ID + " = ?", new string[] { sessionId.ToString() });
        }

        /// <summary>
        /// Selects session ids through the sessions table, so it must run while those session rows
        /// still exist. SessionsSql.RemoveAllFromTag calls it before deleting them.
        /// </summary>
        internal void RemoveAllFromTag(string tagId)
        {
            var db = this.WritableDatabase;
            LogConf.LogSql.V("Measurements RemoveAllFromTag(" + tagId + ")");
            CreateTable(this.WritableDatabase);
            db.ExecSQL("DELETE FROM " + TABLE_NAME + " WHERE " + KEY_SESSION_ID + " IN (SELECT id FROM sessions WHERE tagId = ?)", new object[] { tagId });
        }
    }
}
