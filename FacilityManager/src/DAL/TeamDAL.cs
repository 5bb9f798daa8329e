/*
 * Caches the current employee's teams locally. Each team goes in the Team table, its employee and
 * property links go in two cross-reference tables, and its categories are flattened into
 * SerializedCategories using '^'. GetTeams downloads teams when online and replaces the whole
 * local set with them. It then answers from the local tables through GetTeamsLocal, so offline
 * callers get the cached teams plus an error message. The delete overrides remove a team's link
 * rows together with the team in one transaction. InsertOrReplaceAll rewrites each team's links
 * before saving the teams.
 */
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.WebAPI;
using Plugin.Connectivity;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseData;

namespace FacilityManager.DAL
{
    public class TeamDAL : talrarelBaseDAL
    {
        protected override void CreateTables()
        {
            CreateTable<Team>();
            CreateTable<TeamEmployeeXref>();
            CreateTable<TeamPropertyXref>();
        }

        /// <summary>
        /// Link tables are emptied before the teams. A transaction is opened only if none is
        /// active, so inside a caller's transaction this work joins it and the commit or rollback
        /// is left to the caller.
        /// </summary>
        public override int DeleteAll<Team>()
        {
            int deleted = 0;
            bool transactionFromHere = false;
            try
            {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    transactionFromHere = true;
                }

                base.DeleteAll<TeamEmployeeXref>();
                base.DeleteAll<TeamPropertyXref>();
                deleted = base.DeleteAll<Team>();

                if (transactionFromHere)
                {
                    Commit();
                }
            }
            catch (Exception ex)
            {
                // Only a transaction opened here is rolled back. The rethrown exception carries
                // the original message as text, not as an inner exception.
                deleted = 0;
                if (transactionFromHere)
                {
                    Rollback();
                }
                throw new Exception(Locale.err_deleteTeams + ":" + ex.Message);
            }
            return deleted;
        }

        /// <summary>
        /// Uses the same transaction pattern as DeleteAll. It removes one team's employee and
        /// property links, then the team row, and returns the count from the base delete of that
        /// row.
        /// </summary>
        public override int Delete<Team>(long ID)
        {
            int deleted = 0;
            bool transactionFromHere = false;
            try
            {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    transactionFromHere = true;
                }

                DeleteTeamEmployeeXrefs(ID);
                DeleteTeamPropertyXrefs(ID);
                deleted = base.Delete<Team>(ID);

                if (transactionFromHere)
                {
                    Commit();
                }
            }
            catch (Exception ex)
            {
                if (transactionFromHere)
                {
                    Rollback();
                }
                throw new Exception(Locale.err_deleteTeam + ": " + ex.Message);
            }
            return deleted;
        }
        /// <summary>
        /// Routes through the ID overload, so the team's links are removed too.
        /// </summary>
        public override int Delete<Team>(Team item)
        {
            return Delete<Team>(item.ID);
        }

        public override long InsertOrReplaceAll(IEnumerable<TALRAREL.Mobile.Models.talrarelBaseModel> teams)
        {
            long result = 0;
            try
            {
                // Null or empty input returns 0 before any transaction is opened.
                if (teams == null || teams.Count() == 0)
                {
                    return 0;
                }
                // This transaction is opened unconditionally, unlike in the delete overrides.
                BeginTransaction();
                foreach (Team team in teams)
                {
                    // The team's existing links are cleared first, so links absent from the new
                    // data do not survive.
                    DeleteTeamEmployeeXrefs(team.ID);
                    DeleteTeamPropertyXrefs(team.ID);
                    if (team.Employees != null)
                    {
                        base.InsertOrReplaceAll(team.Employees);
                    }
                    if (team.Properties != null)
                    {
                        base.InsertOrReplaceAll(team.Properties);
                    }
                    // Categories "Roof" and "Pump" become "Roof^Pump", which GetTeamsLocal and
                    // GetTeam split back into a list.
                    team.SerializedCategories = string.Join("^", team.Categories);
                }

                result = base.InsertOrReplaceAll(teams);
                Commit();
            }
            catch (Exception ex)
            {
                // Any failure rolls back the whole batch and is reported as a result of 0 instead
                // of an exception.
                result = 0;
                Rollback();
            }
            return result;
        }

        public async Task<DALResponse<List<Team>>> GetTeams()
        {
            var response = new DALResponse<List<Team>>();
            try
            {
                // Offline, the request is skipped, but the local teams are still returned along
                // with the no-connection message.
                if (CrossConnectivity.Current.IsConnected)
                {
                    EmployeeTeamsService downloader = new EmployeeTeamsService(FMSession.Employee.ID);
                    var teamsResponse = await downloader.SendWebRequestAsync();
                    if (teamsResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response.AuthenticationRequired = true;
                    }
                    else if (teamsResponse.IsSuccess)
                    {
                        // The local set is wiped before inserting, so teams the server no longer
                        // returns disappear locally.
                        DeleteAll<Team>();
                        InsertOrReplaceAll(teamsResponse.Response);
                    }
                    else
                    {
                        response.ErrorMessage = teamsResponse.ErrorMessage;
                    }
                }
                else
                {
                    response.ErrorMessage = Locale.err_noConn;
                }
                // Runs after every branch that did not throw, including unauthorized and failed
                // downloads.
                response.Item = GetTeamsLocal();
            }
            catch (Exception ex)
            {
                response.Item = null;
                response.ErrorMessage = ex.Message;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }
            return response;
        }

        public List<Team> GetTeamsLocal()
        {
            // Reads all three tables once and matches links to teams in memory, rather than
            // querying per team.
            var teams = Table<Team>().ToList();
            var empXrefs = Table<TeamEmployeeXref>().ToList();
            var propXrefs = Table<TeamPropertyXref>().ToList();
            if (teams != null)
            {
                foreach (var team in teams)
                {
                    team.Employees = empXrefs.Where(x => x.TeamId == team.ID).ToList();
                    team.Properties = propXrefs.Where(x => x.TeamId == team.ID).ToList();
                    // Blank or whitespace-only SerializedCategories gives an empty list rather
                    // than a list holding one empty string.
                    team.Categories = string.IsNullOrWhiteSpace(team.SerializedCategories) ? new List<string>() : team.SerializedCategories.Split('^').ToList();
                }
            }
            return teams;
        }

        /// <summary>
        /// Loads one team and its links with queries filtered by this id, and rebuilds categories
        /// the same way as GetTeamsLocal.
        /// </summary>
        public Team GetTeam(long id)
        {
            var team = Load<Team>(id);
            team.Employees = Table<TeamEmployeeXref>().Where(x => x.TeamId == id).ToList();
            team.Properties = Table<TeamPropertyXref>().Where(x => x.TeamId == id).ToList();
            team.Categories = string.IsNullOrWhiteSpace(team.SerializedCategories) ? new List<string>() : team.SerializedCategories.Split('^').ToList();
            return team;
        }

        private void DeleteTeamEmployeeXrefs(long teamId)
        {
            Execute($"DELETE FROM TeamEmployeeXref WHERE TeamId = {teamId}");
        }

        private void DeleteTeamPropertyXrefs(long teamId)
        {
            Execute($"DELETE FROM TeamPropertyXref WHERE TeamId = {teamId}");
        }
    }
}
