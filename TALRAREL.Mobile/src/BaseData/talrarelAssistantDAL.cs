using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    /// <summary>
    /// Stores the assistant's data: actions, keywords and translations downloaded from the mobile
    /// service, and the search index built from the app's own records.
    /// </summary>
    public class talrarelAssistantDAL : talrarelSystemDAL
    {
        #region CreateTables
        protected override void CreateTables()
        {
            CreateTable<AIIndex>();
            CreateTable<AIActionMaster>();
            CreateTable<AIActionIndex>();
            CreateTable<AIActionData>();
            CreateTable<AIActionDataKeywords>();
            CreateTable<AIKeywordIndex>();
            CreateTable<AITranslation>();
        }
        #endregion

        #region AIData
        /// <summary>
        /// Downloads each assistant table. A table whose call fails keeps its stored rows.
        /// </summary>
        public async Task GetAIData()
        {
            await SyncTable<AIActionMaster>();
            await SyncTable<AIActionIndex>();
            await SyncTable<AIActionData>();
            await SyncTable<AIActionDataKeywords>();
            await SyncTable<AIKeywordIndex>();
            await SyncTable<AITranslation>();
        }

        /// <summary>
        /// Calls the mobile service method "Get" + the model name, for example GetAITranslation,
        /// and replaces the table with the rows it returns.
        /// </summary>
        async Task SyncTable<T>() where T : talrarelBaseModel, new()
        {
            talrarelWebResponse<List<T>> webResponse = await new talrarelWebAPIService<List<T>>("Get" + typeof(T).Name).SendWebRequestAsync(new Dictionary<string, string>());
            if (webResponse.IsSuccess && webResponse.Response != null)
            {
                DeleteAll<T>();
                InsertAll(webResponse.Response);
            }
        }
        #endregion

        #region Index
        /// <summary>
        /// Indexes the records of every ICaldanexAIDAL in the app's assembly. Only records marked
        /// modified are written; a record already indexed under the same type and hMy is updated.
        /// </summary>
        public void Crawl()
        {
            foreach (Type type in Application.Current.GetType().Assembly.GetTypes()
                .Where(o => typeof(ICaldanexAIDAL).IsAssignableFrom(o) && !o.IsAbstract && o.GetConstructor(Type.EmptyTypes) != null))
            {
                ICaldanexAIDAL dal = (ICaldanexAIDAL)Activator.CreateInstance(type);
                foreach (ICaldanexAI record in dal.GetIndexData().Where(o => o.IsModified))
                {
                    string sObjectType = record.GetType().Name;
                    long lhMy = record.hMy;
                    AIIndex index = Table<AIIndex>().Where(o => o.ObjectType == sObjectType && o.hMy == lhMy).FirstOrDefault() ?? new AIIndex();
                    index.ObjectType = sObjectType;
                    index.hMy = lhMy;
                    index.Description = record.SearchableText;
                    index.ParentType1 = record.ParentType1;
                    index.ParentValue1 = record.ParentValue1;
                    index.ParentType2 = record.ParentType2;
                    index.ParentValue2 = record.ParentValue2;
                    Save(index);
                }
            }
        }
        #endregion
    }
}
