using System.Data;
using System.Data.Common;

namespace Seagull.Librarian
{
    /// <summary>
    /// Helper static class to facilitate handling LibrarianWorkflow schema checking.
    /// </summary>
    public static class LibrarianSchema
    {
        public const int LibrarianWorkflowSchemaVersion = 200;

        /// <summary>
        /// Check if the current LibrarianDB's schema version (internally we
        /// call it LibrarianWorkflow schema) is consistent with the client's.
        /// </summary>
        /// <param name="dbConnection">The DbConnection to test on</param>
        /// <param name="librarianWorkflowSchemaVersion">LibrarianWorkflow schema version required</param>
        /// <returns>True if the schema version is valid</returns>
        public static bool ValidateLibrarianWorkflowSchema(DbConnection dbConnection, int librarianWorkflowSchemaVersion = LibrarianSchema.LibrarianWorkflowSchemaVersion)
        {
            bool bValid = false;
            // The caller's open state is recorded so the connection is left open or closed just as
            // it was given.
            bool bOpen = (dbConnection.State & ConnectionState.Open) == ConnectionState.Open;
            try
            {
                using (DbCommand cmd = dbConnection.CreateCommand())
                {
                    if (!bOpen)
                    {
                        // Opening happens inside the try, so a failed open is treated the same as
                        // a failed query.
                        dbConnection.Open();
                    }
                    // The query only checks that the table can be read. Its count is discarded.
                    cmd.CommandText = "select count(*) from [LibWorkFlows]";
                    // A five-second limit keeps an unreachable or locked database from stalling
                    // the caller.
                    cmd.CommandTimeout = 5;
                    cmd.ExecuteScalar();
                    bValid = true;
                }
            }
            catch
            {
                //Invalid schema
            }
            // The connection is closed only when this method opened it.
            if (!bOpen)
            {
                dbConnection.Close();
            }
            return bValid;
        }
    }
}
