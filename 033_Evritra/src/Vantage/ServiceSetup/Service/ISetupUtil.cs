/*
 * Abstracts package lookup, process launch, secured folder creation and embedded cab version
 * reads, so Setup can be tested.
 */
using System.Diagnostics;
using System;

namespace Evritra.Vantage.ServiceSetup.Service
{
   public interface ISetupUtil
    {
        string FindPackageInstallPath(string pfn);

        bool StartProcess(Process process);
        bool CreateSecurityFolder(string path);


        Version GetEmbededSvcVersion(string pfn);
    }
}
