/*
 * Shared base class for the SQL Server tool actions. It maps the tool's exit codes to log messages
 * and a pass/fail result, and it records the raw code in the context's ReturnCode property. It
 * provides the argument helpers that derived actions call in their own GetCommandLine overrides,
 * so the order of those calls decides the switch order. Boolean switches read PropertyAsBoolean,
 * and the other helpers expand a string property and add their switch only when the value is
 * non-empty. The helpers that return bool return false when a required path is blank or missing,
 * which lets callers stop building the command line. It also lists the SQL Server instances found
 * on the network and the databases on a chosen server.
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
    using static String;

    public abstract class SQLServerActionBase : RedGateActionBase
    {
        /// <summary>
        /// Discards the handled flag. Callers that need to know whether the code was recognised use
        /// the two-argument overload.
        /// </summary>
        public override bool InterpretResult(int resultCode) => InterpretResult(resultCode, out var _);

        /// <summary>
        /// The base interpretation is computed first and serves as the fallback. Only code 0
        /// (always true) and code 63 (true unless FailWhenIdentical is set) override it. Every
        /// other listed code logs an error and returns the base value, and an unlisted code logs
        /// nothing and leaves handled false. For example, code 1 logs a general error, sets
        /// handled, and returns whatever base.InterpretResult(1) gave.
        /// </summary>
        public bool InterpretResult(int resultCode, out bool handled)
        {
            var returnValue = base.InterpretResult(resultCode);

            // Written before the switch, so ReturnCode holds the raw exit code for every result,
            // listed or not.
            Context.Properties.PropertyAsInteger["ReturnCode"] = resultCode;

            handled = false;

            switch (resultCode)
            {
                // Success is returned directly, even if the base interpretation was false.
                case 0:
                    Context.SendLogMessage($"{ExecutableName()} reported successful completion.",
                        StatusType.Success);
                    handled = true;
                    return true;
                case 1:
                    Context.SendLogMessage($"{ExecutableName()} reported a general error.", StatusType.Error);
                    handled = true;
                    // Uses break rather than return, so the base result decides success for this
                    // code and for each later error code except 63.
                    break;
                case 3:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported an illegal arguement duplication error.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 8:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported an unsatisfied argument dependency - E.g. /arg2 depends on /arg1 but you have specified /arg2 without specifying /arg1.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 32:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported a value out of range error. A numeric value supplied for an arguement is outside the valid range.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 33:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported a value overflow error. A value supplied for an argument was too large.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 34:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported a value invalid for argument error. A value supplied for an argument was invalid.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 35:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported a software license error. Has the trail period expired?",
                        StatusType.Error);
                    handled = true;
                    break;
                case 61:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported deployment warnings. Serious warnings for the deployment were detected. Setting the abort on warnings level to high will ignore lower level warnings.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 62:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported a high level parser error. SQL Compare encounted high level errors when parsing the scripts folder.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 63:
                    // Identical databases count as a failure only when FailWhenIdentical is set.
                    // When it is false, code 63 logs a success message and returns true; when it
                    // is true, it logs an error and returns false. FailWhenIdentical is read from
                    // the action's Properties, while ReturnCode above is written to
                    // Context.Properties.
                    var failWhenIdentical = Properties.PropertyAsBoolean["FailWhenIdentical"];
                    handled = true;
                    if (failWhenIdentical)
                        Context.SendLogMessage(
                            $"{ExecutableName()} reported that the databases are identical. The databases being compared are identical, turn off fail when identical to ignore this error.",
                            StatusType.Error);
                    else
                        Context.SendLogMessage(
                            $"{ExecutableName()} reported that the databases are identical. Fail when identical is not set therefore ignoring reported error.",
                            StatusType.Success);
                    return !failWhenIdentical;
                case 64:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported a command line usage error. An argument was incorrectly passed on the command line, be sure the set options are valid.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 65:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported a data error. Data used by SQL Compare has been reported to be invalid or corrupted.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 69:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported a resource unavailable error. Be sure that all resources or services required are available.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 70:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported an unhandled exception. See the SQL Compare log for more details.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 73:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported a failure to create a report. See the SQL Compare log for more detail.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 74:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported an I/O error. If the report already exists be sure to use the force updates option.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 77:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported a permission error. The specified actions can not be completed due to the user not having the necessary permissions.",
                        StatusType.Error);
                    handled = true;
                    break;
                // Logged as an error and returns the base result; unlike 63, this code does not
                // read FailWhenIdentical.
                case 79:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported that the databases are not identical. The fail when identical option enables this error.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 126:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported an SQL server error. See the SQL Compare log for more details.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 130:
                    Context.SendLogMessage($"{ExecutableName()} reported the user stopped execution.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 400:
                    Context.SendLogMessage(
                        $"{ExecutableName()} reported a bad request error. Two mutually exclusive switches may have been turned on.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 402:
                    Context.SendLogMessage($"{ExecutableName()} reported a not licensed error.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 499:
                    Context.SendLogMessage($"{ExecutableName()} reported activation cancelled by user.",
                        StatusType.Error);
                    handled = true;
                    break;
                case 500:
                    Context.SendLogMessage($"{ExecutableName()} reported an unhandled exception has occurred.",
                        StatusType.Error);
                    handled = true;
                    break;
            }

            // Reached by every code except 0 and 63, including codes not listed above.
            return returnValue;
        }

        /// <summary>
        /// Adds the switch /Include with the value Identical when IncludeIdentical is true, and
        /// reports whether it did. No Quoting mode is passed, unlike the path-valued helpers.
        /// </summary>
        protected bool AddArgumentIncludeIdentical(CommandLineBuilder commandLine)
        {
            if (Properties.PropertyAsBoolean["IncludeIdentical"])
            {
                commandLine.AddArgument("/Include", "Identical");
                return true;
            }

            return false;
        }

        /// <summary>
        /// A blank value returns false with nothing added, and the ArgFile actions return this
        /// value directly, so a blank or missing file fails command-line building. A path that does
        /// not exist also sends a message quoting the path.
        /// </summary>
        protected bool AddArgumentArgFile(CommandLineBuilder commandLine)
        {
            var argFile = ExpandProperty("ArgFile");
            if (IsNullOrEmpty(argFile)) return false;

            if (!File.Exists(argFile))
            {
                SendMessage(
                    $"The path specified for the Compare Argument File: [{argFile}] does not exist.");
                return false;
            }

            commandLine.AddArgument("/Argfile", argFile, Quoting.Auto);
            return true;
        }

        /// <summary>
        /// Here the property and switch are spelled password1 in lower case; the UserName1,
        /// Database1 and Server1 helpers below use capitalised names.
        /// </summary>
        protected void AddArgumentPassword1(CommandLineBuilder commandLine)
        {
            var password1 = ExpandProperty("password1");
            if (!IsNullOrEmpty(password1))
                commandLine.AddArgument("/password1", password1, Quoting.Auto);
        }

        /// <summary>
        /// Like the other single-value helpers here, this adds its switch only when the expanded
        /// value is non-empty, and a blank value silently leaves the switch out.
        /// </summary>
        protected void AddArgumentUserName1(CommandLineBuilder commandLine)
        {
            var userName1 = ExpandProperty("UserName1");
            if (!IsNullOrEmpty(userName1))
                commandLine.AddArgument("/UserName1", userName1, Quoting.Auto);
        }

        protected void AddArgumentDatabase1(CommandLineBuilder commandLine)
        {
            var database1 = ExpandProperty("Database1");
            if (!IsNullOrEmpty(database1))
                commandLine.AddArgument("/Database1", database1, Quoting.Auto);
        }

        protected void AddArgumentDatabase2(CommandLineBuilder commandLine)
        {
            var database2 = ExpandProperty("Database2");
            if (!IsNullOrEmpty(database2))
                commandLine.AddArgument("/Database2", database2, Quoting.Auto);
        }

        protected void AddArgumentServer1(CommandLineBuilder commandLine)
        {
            var server1 = ExpandProperty("Server1");
            if (!IsNullOrEmpty(server1))
                commandLine.AddArgument("/Server1", server1, Quoting.Auto);
        }

        /// <summary>
        /// Force and IgnoreParserErrors are read as booleans, not expanded strings; false adds
        /// nothing.
        /// </summary>
        protected void AddArgumentForce(CommandLineBuilder commandLine)
        {
            if (Properties.PropertyAsBoolean["Force"])
                commandLine.AddArgument("/Force");
        }

        protected void AddArgumentIgnoreParserErrors(CommandLineBuilder commandLine)
        {
            if (Properties.PropertyAsBoolean["IgnoreParserErrors"])
                commandLine.AddArgument("/IgnoreParserErrors");
        }

        /// <summary>
        /// A blank MakeScripts returns true with no switch; the Validate methods of the MakeScripts
        /// actions are what require it. Trailing backslashes are trimmed before the existence
        /// check, and the trimmed path is what gets passed, e.g. C:\Scripts\\ becomes C:\Scripts. A
        /// missing folder sends a message and returns false.
        /// </summary>
        protected bool AddArgumentMakeScripts(CommandLineBuilder commandLine)
        {
            var makeScripts = ExpandProperty("MakeScripts");
            if (!IsNullOrEmpty(makeScripts))
            {
                makeScripts = makeScripts.TrimEnd('\\');
                if (!Directory.Exists(makeScripts))
                {
                    SendMessage(
                        $"The path specified for the Make Scripts path: [{makeScripts}] does not exist.");
                    return false;
                }

                commandLine.AddArgument("/MakeScripts", makeScripts, Quoting.Auto);
            }

            return true;
        }

        /// <summary>
        /// The expanded Options value is passed as one argument with the builder's default quoting.
        /// </summary>
        protected void AddArgumentOptions(CommandLineBuilder commandLine)
        {
            var options = ExpandProperty("Options");
            if (!IsNullOrEmpty(options))
                commandLine.AddArgument("/Options", options);
        }

        /// <summary>
        /// Adds /ScriptFile and then /SyncScriptEncoding if an encoding is set. Because of the
        /// early return, an encoding set without a script file is dropped. AddArgumentScriptFile
        /// below adds the same two switches.
        /// </summary>
        protected void AddArgumentSyncScriptsEncoding(CommandLineBuilder commandLine)
        {
            var scriptFile = ExpandProperty("ScriptFile");
            if (IsNullOrEmpty(scriptFile)) return;

            commandLine.AddArgument("/ScriptFile", scriptFile, Quoting.Auto);

            var syncScriptEncoding = ExpandProperty("SyncScriptEncoding");
            if (!IsNullOrEmpty(syncScriptEncoding))
                commandLine.AddArgument("/SyncScriptEncoding", syncScriptEncoding);
        }

        protected void AddArgumentScriptFile(CommandLineBuilder commandLine)
        {
            var scriptFile = ExpandProperty("ScriptFile");
            if (IsNullOrEmpty(scriptFile)) return;

            commandLine.AddArgument("/ScriptFile", scriptFile, Quoting.Auto);

            var syncScriptEncoding = ExpandProperty("SyncScriptEncoding");
            if (!IsNullOrEmpty(syncScriptEncoding))
                commandLine.AddArgument("/SyncScriptEncoding", syncScriptEncoding);
        }

        /// <summary>
        /// Trailing backslashes are removed from the folder path before it is passed, e.g.
        /// D:\Right\ becomes D:\Right. No existence check is made; AddArgumentScripts1 does the
        /// same for Scripts1.
        /// </summary>
        protected void AddArgumentScripts2(CommandLineBuilder commandLine)
        {
            var scripts2 = ExpandProperty("Scripts2");
            if (IsNullOrEmpty(scripts2)) return;

            scripts2 = scripts2.TrimEnd('\\');

            commandLine.AddArgument("/Scripts2", scripts2, Quoting.Auto);
        }

        protected void AddArgumentScripts1(CommandLineBuilder commandLine)
        {
            var scripts1 = ExpandProperty("Scripts1");
            if (IsNullOrEmpty(scripts1)) return;

            scripts1 = scripts1.TrimEnd('\\');

            commandLine.AddArgument("/Scripts1", scripts1, Quoting.Auto);
        }


        /// <summary>
        /// The property Synchronise maps to the switch spelled /Synchronize.
        /// </summary>
        protected void AddArgumentSynchronise(CommandLineBuilder commandLine)
        {
            if (Properties.PropertyAsBoolean["Synchronise"])
                commandLine.AddArgument("/Synchronize");
        }

        /// <summary>
        /// connectionInfo must be a string holding server, user name and password separated by
        /// Environment.NewLine. A blank user name switches the connection to integrated security,
        /// and the password is then ignored. The connection uses read-only intent and is opened
        /// only to read the Databases schema collection. Cast, parse and connection failures
        /// propagate to the caller.
        /// </summary>
        public object[] GetSQLDatabaseNames(object connectionInfo)
        {
            var info = new ActionSQLServerConnectionInfo((string)connectionInfo);

            var builder = new SqlConnectionStringBuilder
            {
                ApplicationIntent = ApplicationIntent.ReadOnly,
                DataSource = info.ServerName
            };

            if (!IsNullOrEmpty(info.UserName))
            {
                builder.UserID = info.UserName;
                builder.Password = info.Password;
            }
            else
                builder.IntegratedSecurity = true;

            var connectionString = builder.ConnectionString;

            var names = new ArrayList();

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                var schema = connection.GetSchema("Databases");

                // Takes the database_name column of each schema row; Field<string> yields null for
                // a DBNull value.
                foreach (DataRow row in schema.Rows)
                    names.Add(row.Field<string>("database_name"));
            }

            return names.ToArray();
        }

        /// <summary>
        /// Returns whatever instances SqlDataSourceEnumerator finds at call time. Each becomes
        /// ServerName\InstanceName, or just ServerName when the instance name is empty, as for a
        /// default instance whose DBNull InstanceName converts to an empty string. Example: server
        /// DB01 with instance SQLEXPRESS gives DB01\SQLEXPRESS.
        /// </summary>
        public object[] GetSQLServerNames(object value)
        {
            var dataTable = SqlDataSourceEnumerator.Instance.GetDataSources();
            var names = new ArrayList();

            foreach (DataRow row in dataTable.Rows)
            {
                var sInstanceName = row["InstanceName"].ToString();
                var sServerName = row["ServerName"].ToString();

                var sFull = $"{sServerName}\\{sInstanceName}";

                names.Add(!IsNullOrEmpty(sInstanceName) ? sFull : sServerName);
            }

            return names.ToArray();
        }
    }
}
