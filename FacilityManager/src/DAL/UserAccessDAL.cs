/*
 * Holds page-level and element-level access records locally. Each Update method replaces its whole
 * table, deleting every row before inserting the new list, and the Get methods read those tables
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacilityManager.Models;
using TALRAREL.Mobile.BaseData;

namespace FacilityManager.DAL
{
    public class UserAccessDAL : talrarelSystemDAL
    {
        protected override void CreateTables()
        {
            CreateTable<PageAccess>();
            CreateTable<ElementAccess>();
        }

        public void UpdatePageAccess(List<PageAccess> pages)
        {
            DeleteAll<PageAccess>();
            InsertAll(pages);
        }

        public List<PageAccess> GetPageAccess()
        {
            return Table<PageAccess>().ToList();
        }

        public void UpdateElementAccess(List<ElementAccess> elements)
        {
            DeleteAll<ElementAccess>();
            InsertAll(elements);
        }

        public List<ElementAccess> GetElementAccess()
        {
            return Table<ElementAccess>().ToList();
        }

        public ElementAccess GetElementAccess(string id)
        {
            // Returns the first element whose id equals the given one, or null when there is none.
            return Table<ElementAccess>().FirstOrDefault(ea => ea.id.Equals(id));
        }
    }
}
