/*
 * Holds a server name, user name and password parsed, in that order, from one string split on
 * Environment.NewLine.
 */
using System;
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer
{
    class ActionSQLServerConnectionInfo
    {
        public ActionSQLServerConnectionInfo(string parameter)
        {
            // StringSplitOptions.None keeps empty parts, so a blank user name stays at index 1.
            // Fewer than three parts throws.
            var parts = parameter.Split(new[] {Environment.NewLine}, StringSplitOptions.None);
            ServerName = parts[0];
            UserName = parts[1];
            Password = parts[2];
        }

        public string ServerName = string.Empty;
        public string UserName = string.Empty;
        public string Password = string.Empty;
    }
}
