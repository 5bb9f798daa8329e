/*
 * Copies stored sync log entries into view-model objects field by field. Each copy gets an empty
 * string in place of a null message, and entries whose object id is zero or negative are dropped
 * rather than copied.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;
using FacilityManager.Utils;

namespace FacilityManager.ViewModels
{
  public class SyncLogVM
  {
    public bool WasSuccess { get; set; }
    public bool Seen { get; set; }
    public long ObjectId { get; set; }
    public LogTypeEnum ObjectType { get; set; }
    public DateTime TimeStamp { get; set; }
    public string Message { get; set; }


    public static List<SyncLogVM> GetSyncLogVMs(List<SyncLog> logs)
    {
      List<SyncLogVM> vmLogs = new List<SyncLogVM>();

      // A null or empty input gives back an empty list, never null.
      if (logs == null || logs.Count < 1) { return vmLogs; }

      foreach (var log in logs)
      {
        SyncLogVM vm = new SyncLogVM
        {
          ObjectId = log.ObjectId,
          ObjectType = log.ObjectType,
          TimeStamp = log.TimeStamp,
          Message = log.Message,
          WasSuccess = log.WasSuccess,
          Seen = log.Seen
        };

        if (vm.Message == null)
        {
          vm.Message = "";
        }

        if (vm.ObjectId <= 0)
        {
          //Must have object id
          continue;
        }

        vmLogs.Add(vm);
      }

      return vmLogs;
    }
  }
}
