/*
 * Stores audit lists as JSON files and later pushes them to the server through the offline lock
 * manager. SaveAuditDetails writes one file per call, named with the lock serial number.
 * PushAllAuditFilesToServer scans the same directory for those names and matches each serial to a
 * known BLE reader. It then pushes that file's audits and deletes the file once the push succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;

using Autofac;

using Newtonsoft.Json;

using static DRATETIX.Portable.App;

namespace DRATETIX.Portable.Helpers
{

  public class AuditHelper
  {
    private readonly IOfflineLockManager offlineLockManager;
    /// <summary>
    /// Shared by saving and pushing; a blank value makes the push return false at once.
    /// </summary>
    private string docsDir = string.Empty;

    public AuditHelper(string fileDirectory)
    {
      docsDir = fileDirectory;

      offlineLockManager = App.ApplicationContainer.Resolve<IOfflineLockManager>();
    }

    /// <summary>
    /// Returns false on a blank directory, a failed listing or a failed push, and a failed push
    /// also stops the loop; otherwise returns true, even when nothing was sent.
    /// </summary>
    public bool PushAllAuditFilesToServer()
    {
      try
      {
        if(string.IsNullOrWhiteSpace(docsDir))
        {
          return false;
        }

        var directoryInfo = new DirectoryInfo(docsDir);
        var fileInfo = directoryInfo.GetFiles();
        foreach(var file in fileInfo)
        {
          //Retry posting audit logs saved in local files
          try
          {
            var filePath = file.FullName;
            var fileName = file.Name;

            if(!fileName.StartsWith("Audit_", StringComparison.OrdinalIgnoreCase))
            {
              continue;
            }

            // Audit_ABC123_<ticks>.json splits into Audit, ABC123 and <ticks>.json, giving serial
            // ABC123.
            var splitFileName = fileName.Split('_');
            if(splitFileName.Length < 2)
            {
              continue;
            }

            //Get serial number from file name
            var lockSerialNumber = splitFileName[1];

            //Get audit objects from file
            var auditsList = GetAuditFile(filePath);
            // With no matching reader, or no reader list, the file stays on disk for a later call.
            var readerDetails = App.BLEReaderDetails?.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.SerialNumber) && x.SerialNumber.Equals(lockSerialNumber, StringComparison.OrdinalIgnoreCase));
            if(readerDetails != null)
            {
              // Blocks on the async push, and a thrown exception is caught per file; auditsList is
              // null if the file could not be read or parsed.
              var result = offlineLockManager.PushAuditLockData(auditsList, readerDetails).Result;
              if(result)
              {
                DeleteAuditFile(file.Name);
              }
              else
              {
                //Failed to post the audits in local file in server
                return false;
              }
            }
          }
          catch(Exception ex)
          {
            // A failing file is logged and skipped so the remaining files are still tried.
            LogWriter.WriteLog(LogType.Error, nameof(PushAllAuditFilesToServer), string.Format($"exception while pushing the API Push failed audit reports : {file.Name}"), ex);
            //Ignore this file, continue to the next one
          }
        }
      }
      catch(Exception ex)
      {
        LogWriter.WriteLog(LogType.Error, nameof(PushAllAuditFilesToServer), string.Format($"exception while pushing the API Push failed audit reports"), ex);
        return false;
      }

      return true;
    }

    public bool SaveAuditDetails(List<Audits> auditsList, string serialLockNumber)
    {
      // Local time ticks make file names differ per save; File.CreateText would overwrite a
      // same-named file.
      var fileName = $"Audit_{serialLockNumber}_{DateTime.Now.Ticks.ToString()}.json";

      try
      {
        using(StreamWriter sw = File.CreateText(Path.Combine(docsDir, fileName)))
        {
          JsonSerializer serializer = new JsonSerializer();
          serializer.Serialize(sw, auditsList);
        }

        return true;
      }
      catch(Exception ex)
      {
        LogWriter.WriteLog(LogType.Error, nameof(SaveAuditDetails), string.Format($"exception for:{fileName}"), ex);
        return false;
      }
    }

    /// <summary>
    /// Returns null, after logging, when the file cannot be read or is not a JSON list of Audits.
    /// </summary>
    private List<Audits> GetAuditFile(string fileFullPath)
    {
      List<Audits> audits = null;
      try
      {
        var audit = File.ReadAllText(fileFullPath);
        audits = JsonConvert.DeserializeObject<List<Audits>>(audit);
      }
      catch(Exception ex)
      {
        LogWriter.WriteLog(LogType.Error, nameof(GetAuditFile), string.Format($"exception for:{fileFullPath}"), ex);
      }

      return audits;
    }

    private bool DeleteAuditFile(string fileName)
    {
      try
      {
        var directoryInfo = new DirectoryInfo(docsDir);
        // fileName acts as a search pattern in docsDir; only the first match is deleted, and no
        // match still returns true.
        var fileInfo = directoryInfo.GetFiles(fileName);
        if(fileInfo != null && fileInfo.Length != 0)
        {
          File.Delete(fileInfo[0].FullName);
        }
      }
      catch(Exception ex)
      {
        LogWriter.WriteLog(LogType.Error, nameof(DeleteAuditFile), string.Format($"exception for:{fileName}"), ex);
        return false;
      }

      return true;
    }
  }
}
