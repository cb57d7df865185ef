/*
 * Common base for SQL Server tool actions, with three jobs. InterpretResult turns the tool's exit
 * code into a log message and a success flag, and stores the code in the ReturnCode property. The
 * AddArgument helpers each read one action property, through ExpandProperty for text or Properties
 * for flags, and append a switch to the CommandLineBuilder only when that property is set.
 * GetSQLServerNames and GetSQLDatabaseNames list server instances and databases for choosing a
 * data source.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.IO;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.RedGate.SQLServer
{
    public abstract class SQLServerActionBase : RedGateActionBase
    {
        /// <summary>
        /// Overload for callers that need only the success flag. The handled flag is computed and
        /// then discarded.
        /// </summary>
        public override bool InterpretResult(int resultCode)
        {
            bool handled;

            return InterpretResult(resultCode, out handled);
        }

        #region ReturnCodes

        /// <summary>
        /// InterpretResult (IExecuteProgramAction Implementation)
        /// 
        /// Take the result code, save the result code to a property.
        /// Output a human-readable strong describing the result code
        /// and determine if the result code was a success or not.
        /// </summary>
        public bool InterpretResult(int resultCode, out bool handled)
        {
            // Appended only to the message for exit code 35.
            const string licenseErrorMessage = " Has the trail period expired?";

            // Appended only to the message for exit code 70.
            const string additionalDebugInformation = " See the SQL Compare log for more details.";

            // The base class verdict is taken first. It is what the method returns for every code
            // except 0 and 63, which return their own value.
            bool result = base.InterpretResult(resultCode);

            // The code is stored before the switch, so every exit code, including success and
            // codes with no case, is recorded in ReturnCode.
            Context.Properties.set_PropertyAsInteger("ReturnCode", resultCode);

            // Handled stays false for codes with no case below. Those codes get no log message
            // here and keep the base verdict.
            handled = false;

            switch (resultCode)
            {
                // This is the only code forced to success, whatever the base verdict was.
                case 0:
                    Context.SendLogMessage(string.Format("{0} reported successful completion.", ExecutableName()),
                                           StatusType.stSuccess);
                    handled = true;
                    return true;
                // For this and the other error cases, the message is logged as stError and handled
                // is set. The break then leads to the final return of the base verdict, so the
                // code is not forced to failure here.
                case 1:
                    Context.SendLogMessage(string.Format("{0} reported a general error.", ExecutableName()),
                                           StatusType.stError);
                    handled = true;
                    break;
                case 3:
                    Context.SendLogMessage(string.Format("{0} reported an illegal arguement duplication error.",
                                                         ExecutableName()), StatusType.stError);
                    handled = true;
                    break;
                case 8:
                    Context.SendLogMessage(
                        string.Format(
                            "{0} reported an unsatisfied argument dependency - E.g. /arg2 depends on /arg1 but you have specified /arg2 without specifying /arg1.",
                            ExecutableName()), StatusType.stError);
                    handled = true;
                    break;
                case 32:
                    Context.SendLogMessage(
                        string.Format(
                            "{0} reported a value out of range error. A numeric value supplied for an arguement is outside the valid range.",
                            ExecutableName()),
                        StatusType.stError);
                    handled = true;
                    break;
                case 33:
                    Context.SendLogMessage(
                        string.Format("{0} reported a value overflow error. A value supplied for an argument was too large.",
                                      ExecutableName()),
                        StatusType.stError);
                    handled = true;
                    break;
                case 34:
                    Context.SendLogMessage(
                        string.Format(
                            "{0} reported a value invalid for argument error. A value supplied for an argument was invalid.",
                            ExecutableName()),
                        StatusType.stError);
                    handled = true;
                    break;
                case 35:
                    Context.SendLogMessage(string.Format("{0} reported a software license error.{1}", ExecutableName(),
                                                         licenseErrorMessage), StatusType.stError);
                    handled = true;
                    break;
                case 61:
                    Context.SendLogMessage(
                        string.Format(
                            "{0} reported deployment warnings. Serious warnings for the deployment were detected. Setting the abort on warnings level to high will ignore lower level warnings.",
                            ExecutableName()),
                        StatusType.stError);
                    handled = true;
                    break;
                case 62:
                    Context.SendLogMessage(
                        string.Format(
                            "{0} reported a high level parser error. SQL Compare encounted high level errors when parsing the scripts folder.",
                            ExecutableName()),
                        StatusType.stError);
                    handled = true;
                    break;
                case 63:
                    // Here the FailWhenIdentical flag decides the outcome. With the flag off, the
                    // message is logged as stSuccess and true is returned. With the flag on, the
                    // message is an error and false is returned. Either way handled is true and
                    // the base verdict is ignored.
                    bool failWhenIdentical = Properties.get_PropertyAsBoolean("FailWhenIdentical");
                    handled = true;
                    if (failWhenIdentical)
                    {
                        Context.SendLogMessage(
                            string.Format(
                                "{0} reported that the databases are identical. The databases being compared are identical, turn off fail when identical to ignore this error.",
                                ExecutableName()),
                            StatusType.stError);
                    }
                    else
                    {
                        Context.SendLogMessage(
                            string.Format(
                                "{0} reported that the databases are identical. Fail when identical is not set therefore ignoring reported error.",
                                ExecutableName()),
                            StatusType.stSuccess);
                    }
                    return !failWhenIdentical;

                case 64:
                    Context.SendLogMessage(
                        string.Format(
                            "{0} reported a command line usage error. An argument was incorrectly passed on the command line, be sure the set options are valid.",
                            ExecutableName()),
                        StatusType.stError);
                    handled = true;
                    break;
                case 65:
                    Context.SendLogMessage(
                        string.Format(
                            "{0} reported a data error. Data used by SQL Compare has been reported to be invalid or corrupted.",
                            ExecutableName()),
                        StatusType.stError);
                    handled = true;
                    break;
                case 69:
                    Context.SendLogMessage(
                        string.Format(
                            "{0} reported a resource unavailable error. Be sure that all resources or services required are available.",
                            ExecutableName()),
                        StatusType.stError);
                    handled = true;
                    break;
                case 70:
                    Context.SendLogMessage(string.Format("{0} reported an unhandled exception.{1}", ExecutableName(), additionalDebugInformation) , StatusType.stError);
                    handled = true;
                    break;
                case 73:
                    Context.SendLogMessage(string.Format("{0} reported a failure to create a report. See the SQL Compare log for more detail.", ExecutableName()) , StatusType.stError);
                    handled = true;
                    break;
                case 74:
                    Context.SendLogMessage(
                        string.Format(
                            "{0} reported an I/O error. If the report already exists be sure to use the force updates option.",
                            ExecutableName()),
                        StatusType.stError);
                    handled = true;
                    break;
                case 77:
                    Context.SendLogMessage(
                        string.Format(
                            "{0} reported a permission error. The specified actions can not be completed due to the user not having the necessary permissions.",
                            ExecutableName()),
                        StatusType.stError);
                    handled = true;
                    break;
                case 79:
                    Context.SendLogMessage(
                        string.Format(
                            "{0} reported that the databases are not identical. The fail when identical option enables this error.",
                            ExecutableName()),
                        StatusType.stError);
                    handled = true;
                    break;
                case 126:
                    Context.SendLogMessage(string.Format("{0} reported an SQL server error. See the SQL Compare log for more details.", ExecutableName()), StatusType.stError );
                    handled = true;
                    break;
                case 130:
                    Context.SendLogMessage(string.Format("{0} reported the user stopped execution.", ExecutableName()), StatusType.stError );
                    handled = true;
                    break;
                case 400:
                    Context.SendLogMessage(string.Format("{0} reported a bad request error. Two mutually exclusive switches may have been turned on.", ExecutableName()), StatusType.stError );
                    handled = true;
                    break;
                case 402:
                    Context.SendLogMessage(string.Format("{0} reported a not licensed error.", ExecutableName()), StatusType.stError );
                    handled = true;
                    break;
                case 499:
                    Context.SendLogMessage(string.Format("{0} reported activation cancelled by user.", ExecutableName()), StatusType.stError );
                    handled = true;
                    break;
                case 500:
                    Context.SendLogMessage(string.Format("{0} reported an unhandled exception has occurred.", ExecutableName()), StatusType.stError );
                    handled = true;
                    break;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// When the IncludeIdentical flag is true, /Include is added with the value Identical and
        /// the method returns true. Otherwise nothing is added and it returns false.
        /// </summary>
        protected bool AddArgumentIncludeIdentical(CommandLineBuilder commandLine)
        {
            if (Properties.get_PropertyAsBoolean("IncludeIdentical"))
            {
                commandLine.AddArgument("/Include", "Identical");

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false in two cases the caller cannot tell apart: an empty ArgFile, which sends
        /// no message, and a path that is not an existing file, which sends an error. Only an
        /// existing file is added as /Argfile, always quoted, and true is returned. The
        /// argument-file actions return this value as their GetCommandLine result.
        /// </summary>
        protected bool AddArgumentArgFile(CommandLineBuilder commandLine)
        {
            string argumentFile = ExpandProperty("ArgFile");

            if (string.IsNullOrEmpty(argumentFile))
                return false;

            if (!File.Exists(argumentFile))
            {
                SendMessage(
                    string.Format("The path specified for the Compare Argument File: [{0}] does not exist.",
                                  argumentFile), MessageType.mtError);
                return false;
            }

            commandLine.AddArgument("/Argfile", argumentFile, Quoting.quoteAlways);

            return true;
        }

        /// <summary>
        /// Reads the property named "password1" and passes it always quoted, while an empty value
        /// adds nothing. The user name, database and server helpers below follow the same pattern,
        /// with no existence check.
        /// </summary>
        protected void AddArgumentPassword1(CommandLineBuilder commandLine)
        {
            string password = ExpandProperty("password1");

            if (!string.IsNullOrEmpty(password))
            {
                commandLine.AddArgument("/password1", password, Quoting.quoteAlways);
            }
        }

        protected void AddArgumentUserName1(CommandLineBuilder commandLine)
        {
            string userName = ExpandProperty("UserName1");

            if (!string.IsNullOrEmpty(userName))
            {
                commandLine.AddArgument("/UserName1", userName, Quoting.quoteAlways);
            }
        }

        protected void AddArgumentDatabase1(CommandLineBuilder commandLine)
        {
            string database = ExpandProperty("Database1");

            if (!string.IsNullOrEmpty(database))
            {
                commandLine.AddArgument("/Database1", database, Quoting.quoteAlways);
            }
        }

        protected void AddArgumentDatabase2(CommandLineBuilder commandLine)
        {
            string database = ExpandProperty("Database2");

            if (!string.IsNullOrEmpty(database))
            {
                commandLine.AddArgument("/Database2", database, Quoting.quoteAlways);
            }
        }

        protected void AddArgumentServer1(CommandLineBuilder commandLine)
        {
            string server = ExpandProperty("Server1");

            if (!string.IsNullOrEmpty(server))
            {
                commandLine.AddArgument("/Server1", server, Quoting.quoteAlways);
            }
        }

        /// <summary>
        /// A bare switch with no value, added only when the Force flag is true.
        /// </summary>
        protected void AddArgumentForce(CommandLineBuilder commandLine)
        {
            if (Properties.get_PropertyAsBoolean("Force"))
            {
                commandLine.AddArgument("/Force");
            }
        }

        protected void AddArgumentIgnoreParserErrors(CommandLineBuilder commandLine)
        {
            if (Properties.get_PropertyAsBoolean("IgnoreParserErrors"))
            {
                commandLine.AddArgument("/IgnoreParserErrors");
            }
        }

        /// <summary>
        /// Returns false only when MakeScripts is set but, after trimming, is not an existing
        /// directory, and it sends an error message first. An empty property adds nothing and
        /// returns true, which leaves the requirement to MakeScriptsAction.Validate.
        /// </summary>
        protected bool AddArgumentMakeScripts(CommandLineBuilder commandLine)
        {
            string scriptPath = ExpandProperty("MakeScripts");

            if (!string.IsNullOrEmpty(scriptPath))
            {
                // TrimEnd removes every trailing directory separator before both the existence
                // check and the argument. For example, on Windows "C:\out\\" becomes "C:\out".
                scriptPath = scriptPath.TrimEnd(new[] {Path.DirectorySeparatorChar});

                if (!Directory.Exists(scriptPath))
                {
                    SendMessage(
                        string.Format("The path specified for the Make Scripts path: [{0}] does not exist.",
                                      scriptPath),
                        MessageType.mtError);
                    return false;
                }

                commandLine.AddArgument("/MakeScripts", scriptPath, Quoting.quoteAlways);
            }

            return true;
        }

        /// <summary>
        /// The Options value is passed as given, without the explicit quoting mode that the path
        /// arguments use.
        /// </summary>
        protected void AddArgumentOptions(CommandLineBuilder commandLine)
        {
            string option = ExpandProperty("Options");

            if (!string.IsNullOrEmpty(option))
            {
                commandLine.AddArgument("/Options", option);
            }
        }

        /// <summary>
        /// /SyncScriptEncoding is considered only when ScriptFile is set, so an encoding without a
        /// script file is dropped. AddArgumentScriptFile reads the same two properties and adds the
        /// same two arguments. ProjectAction calls this method and ScriptAction calls that one.
        /// </summary>
        protected void AddArgumentSyncScriptsEncoding(CommandLineBuilder commandLine)
        {
            string scriptFile = ExpandProperty("ScriptFile");

            if (!string.IsNullOrEmpty(scriptFile))
            {
                commandLine.AddArgument("/ScriptFile", scriptFile, Quoting.quoteAlways);

                var encoding = ExpandProperty("SyncScriptEncoding");

                if (!string.IsNullOrEmpty(encoding))
                {
                    commandLine.AddArgument("/SyncScriptEncoding", encoding);
                }
            }
        }

        protected void AddArgumentScriptFile(CommandLineBuilder commandLine)
        {
            string scriptFile = ExpandProperty("ScriptFile");

            if (!string.IsNullOrEmpty(scriptFile))
            {
                commandLine.AddArgument("/ScriptFile", scriptFile, Quoting.quoteAlways);

                var encoding = ExpandProperty("SyncScriptEncoding");

                if (!string.IsNullOrEmpty(encoding))
                {
                    commandLine.AddArgument("/SyncScriptEncoding", encoding);
                }
            }
        }

        /// <summary>
        /// Trailing separators are trimmed as in AddArgumentMakeScripts, but the folder is not
        /// checked for existence. AddArgumentScripts1 does the same for Scripts1.
        /// </summary>
        protected void AddArgumentScripts2(CommandLineBuilder commandLine)
        {
            string scriptsPath = ExpandProperty("Scripts2");

            if (!string.IsNullOrEmpty(scriptsPath))
            {
                scriptsPath = scriptsPath.TrimEnd(new [] {Path.DirectorySeparatorChar});

                commandLine.AddArgument("/Scripts2", scriptsPath, Quoting.quoteAlways);
            }
        }

        protected void AddArgumentScripts1(CommandLineBuilder commandLine)
        {
            string scriptsPath = ExpandProperty("Scripts1");

            if (!string.IsNullOrEmpty(scriptsPath))
            {
                scriptsPath = scriptsPath.TrimEnd(new[] {Path.DirectorySeparatorChar});

                commandLine.AddArgument("/Scripts1", scriptsPath, Quoting.quoteAlways);
            }
        }

        /// <summary>
        /// The property is spelled Synchronise, while the switch written to the command line is
        /// /Synchronize.
        /// </summary>
        protected void AddArgumentSynchronise(CommandLineBuilder commandLine)
        {
            if (Properties.get_PropertyAsBoolean("Synchronise"))
            {
                commandLine.AddArgument("/Synchronize");
            }
        }

        #region Datasource Handling

        /// <summary>
        /// Builds a connection string from the connection info, opens a connection and reads the
        /// "Databases" schema collection. It returns the database_name of each row as an object
        /// array. Exceptions from opening or querying propagate to the caller, and the using block
        /// still disposes the connection.
        /// </summary>
        public object[] GetSQLDatabaseNames(object connectionInfo)
        {
            // The argument is cast to string, so a non-string value throws InvalidCastException
            // before any connection is tried.
            var connection = new ActionSQLServerConnectionInfo((string) connectionInfo);

            // With a user name the login uses UID and PWD, otherwise integrated security. For
            // example, server "db01" with no user name gives
            // "ApplicationIntent=ReadOnly;Server=db01;Integrated Security=true".
            string connectionString = string.Format("ApplicationIntent=ReadOnly;Server={0}", connection.ServerName);

            if (!string.IsNullOrEmpty(connection.UserName))
            {
                connectionString += string.Format(";UID={0};PWD={1}",
                                                  connection.UserName, connection.Password);
            }
            else
            {
                connectionString += ";Integrated Security=true";
            }

            var rowList = new ArrayList();

            using (var sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();

                // The SqlClient "Databases" schema collection has one row per database, and each
                // row has a database_name column.
                var dataTable = sqlConnection.GetSchema("Databases");

                foreach (DataRow row in dataTable.Rows)
                {
                    rowList.Add(row.Field<string>("database_name"));
                }
            }

            return rowList.ToArray();
        }

        /// <summary>
        /// Asks SqlDataSourceEnumerator for the SQL Server instances it finds on the network. It
        /// returns one display name per instance as an object array.
        /// </summary>
        public object[] GetSQLServerNames(object value)
        {
            var dataRetrieveServers = SqlDataSourceEnumerator.Instance.GetDataSources();

            var rowList = new ArrayList();

            foreach (DataRow row in dataRetrieveServers.Rows)
            {
                // ToString on a DBNull value gives an empty string, so a row with no instance name
                // falls back to the plain server name.
                var instanceName = row["InstanceName"].ToString();
                var serverName = row["ServerName"].ToString();
                // For example, ServerName "SQL1" with InstanceName "EXPRESS" gives "SQL1\EXPRESS".
                // With an empty instance name the result is just "SQL1".
                var name = string.Format(@"{0}\{1}", serverName, instanceName);

                rowList.Add(string.IsNullOrEmpty(instanceName) ? serverName : name);
            }

            return rowList.ToArray();
        }
        #endregion
    }
}
