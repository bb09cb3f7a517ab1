/*
 * Keeps one OleDbConnection open on a given database path and fills named tables of a caller's
 * DataSet from SQL queries. The constructor opens the connection at once, ChangeConnection closes
 * it and reopens it on another path, and Dispose closes it. The first QueryToDSTable overload runs
 * through that shared connection, while the overload taking a connection string gives the adapter
 * its own. Each failure goes to CentralConsoleAndErrorManager.ThrowExceptionDeveloper along with
 * the connection string or the query.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Cymemex.Common.CentralError;
namespace Cymemex.Common.Infrastructure.Services.OleDB
{
    ///<summary> Valid for works with VFPOLE </summary>
    public class CYMEMEX_VFPOleDB
    {
        /// <summary>
        /// Each query replaces this field, so it holds only the latest adapter, and Dispose
        /// releases just that one.
        /// </summary>
        public OleDbDataAdapter oAdapter;
        public OleDbConnection MinolioOleDBCon = new OleDbConnection();

        public CYMEMEX_VFPOleDB(string DDBBPath)
        {
			try
			{
                MinolioOleDBCon.ConnectionString = "Provider=VFPOLEDB.1;Data Source=" + DDBBPath + ";Mode=Share Exclusive; pooling=false;";
                MinolioOleDBCon.Open();
			}
			catch (Exception e)
			{
				CentralConsoleAndErrorManager.ThrowExceptionDeveloper("trl:Unable to connect to the database: " + MinolioOleDBCon.ConnectionString + "\r\n" + e.Message);
			}
        }

        public bool ChangeConnection(string DDBBPath)
        {
            try
            {
                // The connection is closed first because ADO.NET rejects setting ConnectionString
                // on an open connection.
                MinolioOleDBCon.Close();
                MinolioOleDBCon.ConnectionString = "Provider=VFPOLEDB.1;Data Source=" + DDBBPath + ";Mode=Share Exclusive; pooling=false;";
                MinolioOleDBCon.Open();
                return true;
            }
            catch (Exception e)
            {
                // If Open failed, the new string is reported; if Close failed, the old one still
                // is.
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("trl:Unable to connect to the database: " + MinolioOleDBCon.ConnectionString + "\r\n" + e.Message);
                return false;
            }
        }


        ///Add results to table in Dataset with a specified name, returns true if ok, false elsewhere
        public bool QueryToDSTable(string SQLQuery, ref DataSet DS, string TableName)
        {
            try
            {
                oAdapter = new OleDbDataAdapter(SQLQuery, MinolioOleDBCon);

                // Fill creates the table if it is missing and otherwise adds rows to it, so
                // querying twice into the same TableName appends the second result.
                oAdapter.Fill(DS, TableName);

                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("trl:Query failed: " + SQLQuery + "\r\n" + e.Message);
                return false;
            }
        }

        public bool QueryToDSTable(string SQLQuery, ref DataSet DS, string TableName, string connection)
        {
            try
            {
                // The adapter builds its own connection from this string and opens and closes it
                // inside Fill, so MinolioOleDBCon is untouched.
                oAdapter = new OleDbDataAdapter(SQLQuery, connection);

                oAdapter.Fill(DS, TableName);

                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("trl:Query failed: " + SQLQuery + "\r\n" + e.Message);
                return false;
            }
        }

        public void ClearTable(ref DataSet DS, string TableName)
        {
            // Like RemoveTable, this drops the whole table and not only its rows, and it throws if
            // TableName is not in DS.
            DS.Tables.Remove(TableName);
        }

        public void RemoveTable(ref DataSet DS, string TableName)
        {
            DS.Tables.Remove(TableName);
        }

        public void Dispose()
        {
			try
			{
                if (MinolioOleDBCon != null)
                {
                    if (MinolioOleDBCon.State != ConnectionState.Closed)
                    {
                        MinolioOleDBCon.Close();
                    }
                    MinolioOleDBCon.ResetState();
                }
                if (oAdapter != null)
                {
                    oAdapter.Dispose();
                }
            }
			catch (Exception e)
			{
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper(e.Message);
            }
			// An explicit call stops the finalizer from running Dispose a second time.
			GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the same cleanup when no caller called Dispose.
        /// </summary>
        ~CYMEMEX_VFPOleDB()
        {
            // 1 - Desconectar del recurso (en este caso cerrando la DDBB)
            this.Dispose();
        }

    }
}
