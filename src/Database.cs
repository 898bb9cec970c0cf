/*
 * Gives the rest of the program its PostgreSQL access through Npgsql. An instance holds only a
 * connection string, read from the DatabaseConnection config entry or passed in. Most methods open
 * a new connection per call and dispose of it when done; the overloads taking an NpgsqlConnection
 * use the caller's connection instead. Methods that run caller-built commands first turn null
 * parameter values into DBNull.Value. Two methods run a batch of commands in one transaction, and
 * the GetLastInsertedID overloads read sequence values after inserts.
 */
using System;
using System.Data;
using System.Configuration;
using Npgsql;

namespace CalvaDor.Common
{
   public class Database
    {
        /// <summary>
        /// If the DatabaseConnection entry is missing, the indexer returns null and ToString throws
        /// NullReferenceException when the instance is created.
        /// </summary>
        public Database()
            : this(ConfigurationManager.ConnectionStrings["DatabaseConnection"].ToString())
        { }
               
        private string connectionString;

        /// <summary>
        /// Sets each null parameter Value to DBNull.Value, ADO.NET's form of SQL NULL, so a
        /// parameter left null is sent as NULL. The caller's command keeps the DBNull values
        /// afterwards.
        /// </summary>
        private void ParameterNullcheck(NpgsqlCommand cmd)
        {
            foreach (NpgsqlParameter param in cmd.Parameters)
            {
                if (param.Value == null)
                {
                    param.Value = DBNull.Value;
                }
            }
        }

        public Database(string connectionstr)
        {
            connectionString = connectionstr;
        }

        public NpgsqlConnection GetConnection()
        {
            return new NpgsqlConnection(connectionString);
        }

        /// <summary>
        /// Fill opens the closed connection and closes it again, so no Open call is needed. The
        /// rows go into ds under tblName and are added to any table of that name already there. The
        /// same ds is returned.
        /// </summary>
        public DataSet GetDataSet(string sqlQuery, DataSet ds, string tblName)
        {
            using (NpgsqlConnection npgsqlConn = new NpgsqlConnection(connectionString))
            {
                NpgsqlDataAdapter npgsqlDataAdapter = new NpgsqlDataAdapter { SelectCommand = new NpgsqlCommand(sqlQuery, npgsqlConn) };
                npgsqlDataAdapter.Fill(ds, tblName);
                npgsqlDataAdapter.Dispose();
            }
            return ds;
        }

        /// <summary>
        /// The command is pointed at this method's connection, which replaces any connection it
        /// held.
        /// </summary>
        public DataSet GetDataSet(NpgsqlCommand sqlCmd, DataSet ds, string tblName)
        {
            using (NpgsqlConnection npgsqlConn = new NpgsqlConnection(connectionString))
            {
                NpgsqlDataAdapter npgsqlDataAdapter = new NpgsqlDataAdapter();
                ParameterNullcheck(sqlCmd);
                sqlCmd.Connection = npgsqlConn;
                npgsqlDataAdapter.SelectCommand = sqlCmd;

                npgsqlDataAdapter.Fill(ds, tblName);
                npgsqlDataAdapter.Dispose();
            }
            return ds;
        }

        /// <summary>
        /// Does the same as the overload above, but fills a new DataSet.
        /// </summary>
        public DataSet GetDataSet(NpgsqlCommand sqlCmd, string tblName)
        {
            DataSet ds = new DataSet();
            using (NpgsqlConnection npgsqlConn = new NpgsqlConnection(connectionString))
            {
                NpgsqlDataAdapter npgsqlDataAdapter = new NpgsqlDataAdapter();
                ParameterNullcheck(sqlCmd);
                sqlCmd.Connection = npgsqlConn;
                npgsqlDataAdapter.SelectCommand = sqlCmd;
                npgsqlDataAdapter.Fill(ds, tblName);
                npgsqlDataAdapter.Dispose();
            }
            return ds;
        }

        /// <summary>
        /// An NpgsqlException whose innermost message contains connection is broken, in any letter
        /// case, is retried once on another new connection into the same table; a second failure
        /// propagates. Other Npgsql errors are rethrown, and other exception types pass straight
        /// through.
        /// </summary>
        public DataTable GetDataTable(NpgsqlCommand sqlCmd)
        {
            DataTable dt = new DataTable();

            try
            {
                ParameterNullcheck(sqlCmd);
                using (NpgsqlConnection npgsqlConn = new NpgsqlConnection(connectionString))
                {
                    NpgsqlDataAdapter npgsqlDataAdapter = new NpgsqlDataAdapter();
                    sqlCmd.Connection = npgsqlConn;
                    npgsqlDataAdapter.SelectCommand = sqlCmd;
                    npgsqlDataAdapter.Fill(dt);
                    npgsqlDataAdapter.Dispose();
                }
            }
            catch (NpgsqlException ex)
            {
                if (ex.GetBaseException().Message.ToLower().Contains("connection is broken"))
                {
                    using (NpgsqlConnection npgsqlConn = new NpgsqlConnection(connectionString))
                    {
                        NpgsqlDataAdapter npgsqlDataAdapter = new NpgsqlDataAdapter();
                        sqlCmd.Connection = npgsqlConn;
                        npgsqlDataAdapter.SelectCommand = sqlCmd;
                        npgsqlDataAdapter.Fill(dt);
                        npgsqlDataAdapter.Dispose();
                    }

                }
                else
                {
                    throw ex;
                }

            }

            return dt;
        }

        /// <summary>
        /// The caller owns objCon. Fill opens a closed connection and closes it afterwards, and
        /// leaves an open one open.
        /// </summary>
        public DataTable GetDataTable(NpgsqlConnection objCon, string sqlQuery)
        {
            DataTable datatable = new DataTable();
            NpgsqlDataAdapter npgsqlDataAdapter = new NpgsqlDataAdapter { SelectCommand = new NpgsqlCommand(sqlQuery, objCon) };
            npgsqlDataAdapter.Fill(datatable);
            npgsqlDataAdapter.Dispose();
            return datatable;
        }

        /// <summary>
        /// The connection is opened explicitly because ExecuteNonQuery, unlike Fill, does not open
        /// it. The catch only rethrows, so errors reach the caller unchanged.
        /// </summary>
        public void ExecuteNonQuery(NpgsqlCommand sqlCmd)
        {
            try
            {
                using (NpgsqlConnection npgsqlConn = new NpgsqlConnection(connectionString))
                {
                    ParameterNullcheck(sqlCmd);
                    sqlCmd.Connection = npgsqlConn;
                    npgsqlConn.Open();
                    sqlCmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// objCon must already be open. It stays open, and the caller disposes of it.
        /// </summary>
        public void ExecuteNonQuery(NpgsqlCommand sqlCmd, NpgsqlConnection objCon)
        {
            ParameterNullcheck(sqlCmd);
            sqlCmd.Connection = objCon;
            sqlCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs all commands in one transaction, all or none. On failure it rolls back and rethrows.
        /// </summary>
        public void ExecuteTransactions(NpgsqlCommand[] queries)
        {
            using (NpgsqlConnection npgsqlConn = new NpgsqlConnection(connectionString))
            {
                npgsqlConn.Open();
                NpgsqlTransaction trans = npgsqlConn.BeginTransaction();
                try
                {
                    // Commands run in array order, each on this connection and transaction. An
                    // empty array commits an empty transaction.
                    foreach (NpgsqlCommand query in queries)
                    {
                        ParameterNullcheck(query);
                        query.Transaction = trans;
                        query.Connection = npgsqlConn;
                        query.ExecuteNonQuery();
                    }
                    trans.Commit();
                }
                catch (Exception)//For any other Exception occured during executing 
                {//the database operation,RollBack the transaction.
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds PostgreSQL's default serial sequence name, table_column_seq, so orders and id
        /// give orders_id_seq. For a sequence never used yet, pg_sequence_last_value returns NULL,
        /// and Convert.ToInt32 rejects that DBNull with InvalidCastException.
        /// </summary>
        public int GetLastInsertedID(string tableName, string colName)
        {
            int lastId = -1;
            using (NpgsqlConnection npgsqlConn = new NpgsqlConnection(connectionString))
            {
                npgsqlConn.Open();
                // Reads the sequence's last value, whichever session took it: currval would need
                // the inserting session, and this connection is a new one. The regclass cast
                // resolves the name passed as a parameter.
                string strSQLQuery = "SELECT pg_sequence_last_value(CAST(@sequencename AS regclass))";
                NpgsqlCommand npgsqlCmd = new NpgsqlCommand(strSQLQuery, npgsqlConn);
                npgsqlCmd.Parameters.AddWithValue("sequencename", tableName + "_" + colName + "_seq");
                lastId = Convert.ToInt32(npgsqlCmd.ExecuteScalar());
                npgsqlCmd.Dispose();
            }
            return lastId;
        }

        /// <summary>
        /// Does the same read, for a sequence named directly.
        /// </summary>
        public int GetLastInsertedID(string sequencename)
        {
            int lastId = -1;
            using (NpgsqlConnection npgsqlConn = new NpgsqlConnection(connectionString))
            {
                npgsqlConn.Open();
                string strSQLQuery = "SELECT pg_sequence_last_value(CAST(@sequencename AS regclass))";
                NpgsqlCommand npgsqlCmd = new NpgsqlCommand(strSQLQuery, npgsqlConn);
                npgsqlCmd.Parameters.AddWithValue("sequencename", sequencename);
                lastId = Convert.ToInt32(npgsqlCmd.ExecuteScalar());
                npgsqlCmd.Dispose();
            }
            return lastId;
        }

        /// <summary>
        /// currval is per session. It works on objCon only after nextval has run for this sequence
        /// in that same session, as an insert on that connection does, and it then returns that
        /// session's value whatever other sessions have taken.
        /// </summary>
        public int GetLastInsertedID(string sequencename, NpgsqlConnection objCon)
        {
            string strSQLQuery = "SELECT CURRVAL(CAST(@sequencename AS regclass))";
            NpgsqlCommand npgsqlCmd = new NpgsqlCommand(strSQLQuery, objCon);
            npgsqlCmd.Parameters.AddWithValue("sequencename", sequencename);
            return Convert.ToInt32(npgsqlCmd.ExecuteScalar());
        }

        /// <summary>
        /// Returns the first column of the first row as an int. With no rows, ExecuteScalar returns
        /// null, which Convert.ToInt32 turns into 0. A NULL value arrives as DBNull and throws
        /// InvalidCastException. The int.MinValue start is always overwritten unless an exception
        /// is thrown.
        /// </summary>
        public int ExecuteScalar(NpgsqlCommand sqlCmd)
        {
            int result = int.MinValue;

            ParameterNullcheck(sqlCmd);
            using (NpgsqlConnection npgsqlConn = new NpgsqlConnection(connectionString))
            {
                sqlCmd.Connection = npgsqlConn;
                npgsqlConn.Open();
                result = Convert.ToInt32(sqlCmd.ExecuteScalar());
            }
            return result;
        }

        /// <summary> 
        /// This function executes multiple commands and return Dataset with multiple tables that each table 
        /// corresponding to each command in commands
        /// </summary> 

        public DataSet ExecuteProcedure(NpgsqlCommand[] commands)
        {
            // Tables are added in command order, so ds.Tables[k] holds the rows of commands[k]. A
            // failure in any command rolls back all of them, including writes made by earlier
            // ones, and rethrows.
            DataSet ds = new DataSet();
            using (NpgsqlConnection npConn = new NpgsqlConnection(connectionString))
            {
                npConn.Open();
                NpgsqlTransaction trans = npConn.BeginTransaction();
                try
                {
                    foreach (NpgsqlCommand npcmd in commands)
                    {
                        ParameterNullcheck(npcmd);
                        NpgsqlDataAdapter npAdapter = new NpgsqlDataAdapter();
                        DataTable newTable = new DataTable();
                        npcmd.Transaction = trans;
                        npcmd.Connection = npConn;
                        npAdapter.SelectCommand = npcmd;
                        npAdapter.Fill(newTable);
                        ds.Tables.Add(newTable);
                        npAdapter.Dispose();
                        newTable.Dispose();
                    }
                    trans.Commit();
                }
                catch (Exception)
                {
                    trans.Rollback();
                    throw;
                }
            }
            return ds;
        }

        /// <summary> 
        /// This function takes an array of NpgsqlCommand and exceutes them 
        /// The return value is DataSet containing a table for each command 
        /// </summary> 
        public DataSet GetDataSet(NpgsqlCommand[] sqlCmd)
        {
            DataSet ds = new DataSet();
            // One connection object serves every command. It stays closed, so each Fill opens and
            // closes it around its command. There is no transaction, so a failing command leaves
            // the effects of earlier ones in place.
            NpgsqlConnection npgsqlConn = new NpgsqlConnection(connectionString);
            try
            {
                foreach (NpgsqlCommand eachCmd in sqlCmd)
                {
                    ParameterNullcheck(eachCmd);
                    NpgsqlDataAdapter npgsqlDataAdapter = new NpgsqlDataAdapter();
                    DataTable dt = new DataTable();
                    eachCmd.Connection = npgsqlConn;
                    npgsqlDataAdapter.SelectCommand = eachCmd;
                    npgsqlDataAdapter.Fill(dt);
                    npgsqlDataAdapter.Dispose();
                    ds.Tables.Add(dt);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return ds;
        }

        
    }
}
