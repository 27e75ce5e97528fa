/*
 * Keeps a cache of the shopping list keyed by item Id behind the single DefaultManager and mirrors
 * saves and deletes to App.ParseMethods. GetLatestList and getShoppingId replace the whole cache
 * from App.ParseMethods.GetLatestShoppingList. getItem, DeleteCheckedItems and DeleteEntireList
 * then act on whatever was loaded last. ShareShoppingList reloads the list and works on clones, so
 * the cache is left untouched. It groups recipe rows either by recipe or by obtetixnt and renders
 * everything as an HTML string.
 */
namespace bridavel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using bridavel.Helpers;
    using Xamarin.Forms;

    public class TodoItemManager
    {
        /// <summary>
        /// Keys are item Ids, and SaveTaskAsync keeps each key equal to its item's Id.
        /// </summary>
        private Dictionary<string, TodoItem> mainDictionary;

        public static bool bSyncEverything { get; set; } = false;

        /// <summary>
        /// The constructor is private, so every caller shares this one cache.
        /// </summary>
        public static TodoItemManager DefaultManager { get; } = new TodoItemManager();

        /// <summary>
        /// mainDictionary is created only after Initialize runs, so Initialize must not use it.
        /// </summary>
        private TodoItemManager()
        {
            this.Initialize();
            this.mainDictionary = new Dictionary<string, TodoItem>();
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Keys are copied first because DeleteTaskAsync removes entries, and removing entries
        /// while enumerating a Dictionary throws InvalidOperationException.
        /// </summary>
        public void DeleteCheckedItems()
        {
            List<string> arrayIds = new List<string>();
            foreach (KeyValuePair<string, TodoItem> pair in mainDictionary)
            {
                arrayIds.Add(pair.Key);
            }

            foreach (string Id in arrayIds)
            {
                TodoItem item = mainDictionary[Id];
                if (item.Done)
                {
                    DeleteTaskAsync(item);
                }
            }
        }

        /// <summary>
        /// Each pass removes the first enumerated entry by its item.Id, so the loop shrinks the
        /// dictionary only while every item's Id equals its key.
        /// </summary>
        public void DeleteEntireList()
        {
            while (mainDictionary.Count > 0)
            {
                KeyValuePair<string, TodoItem> pair = mainDictionary.First();
                TodoItem item = pair.Value;
                DeleteTaskAsync(item);
            }
        }

        /// <summary>
        /// filterType 1 lists recipe rows under one heading per recipe. filterType 0 merges recipe
        /// rows per obtetixntId into one summed line, kept separately for done and not-done rows.
        /// Any other value leaves only the recipe placeholder. Returns null for an empty list.
        /// </summary>
        public string ShareShoppingList(int filterType)
        {
            var arrayItems = GetLatestList();
            if (arrayItems == null) return null;
            if (arrayItems.Count == 0) return null;

            // Rows enter each recipe group in this sorted order.
            arrayItems.Sort((a, b) => a.CompareTo(b));

            bool bItems = true;
            bool bObtetixnts = false;
            bool bPersonal = false;
            GetLatestList();

            var shoppingListPersonal = new ShoppingListModel() {LongName = "Personal Items", ShortName = "Personal Items"};
            Dictionary<string, TodoItem> personalDictionary = new Dictionary<string, TodoItem>();
            Dictionary<string, TodoItem> existingObtetixntsDictionary = new Dictionary<string, TodoItem>();

            /* RECIPE SHOPPING LIST */
            var shoppingListObtetixnts = new ShoppingListModel()
                {LongName = "Obtetixnts", ShortName = "Obtetixnts"};
            Dictionary<string, List<TodoItem>> dictionaryDone = new Dictionary<string, List<TodoItem>>();
            Dictionary<string, List<TodoItem>> dictionaryNotDone = new Dictionary<string, List<TodoItem>>();

            var tempList = new ShoppingListModel() {LongName = "Temp", ShortName = "Temp"};
            var recipeGroups = new List<ShoppingListModel>();
            var recipeGroupIds = new List<int>();

            // These rows are clones, so setting the display flags here leaves the cached rows
            // unchanged.
            foreach (TodoItem item in arrayItems)
            {
                if (item.recipeId != 0)
                {
                    item.bigLabelVisible = false;
                    item.gridVisible = true;
                    item.dividerVisible = false;
                    tempList.Add(item);
                }
                else
                {
                    item.bigLabelVisible = false;
                    item.gridVisible = true;
                    item.dividerVisible = false;

                    if (!bItems)
                    {
                        if (!personalDictionary.ContainsKey(item.Id))
                        {
                            shoppingListPersonal.Add(item);
                            personalDictionary.Add(item.Id, item);
                            bPersonal = true;
                        }
                    }
                    else
                    {
                        shoppingListPersonal.Add(item);
                        personalDictionary.Add(item.Id, item);
                        bPersonal = true;
                    }
                }
            }

            // recipeGroupIds stays index-aligned with recipeGroups because both are appended
            // together when a new group is made. App.getRecipe is therefore called once per
            // distinct recipeId, and its title names the group.
            if ((filterType == 1) & (tempList.Count() > 0) & bItems)
            {
                foreach (TodoItem item in tempList)
                {
                    bool found = false;
                    for (var i = 0; i < recipeGroups.Count(); i++)
                    {
                        if (recipeGroupIds[i] == item.recipeId)
                        {
                            recipeGroups[i].Add(item);
                            if (!existingObtetixntsDictionary.ContainsKey(item.Id))
                            {
                                existingObtetixntsDictionary.Add(item.Id, item);
                            }
                            found = true;
                            break;
                        }
                    }

                    if (found == false)
                    {
                        var recipeItem = App.getRecipe(item.recipeId);

                        var recipeGroup = new ShoppingListModel()
                            {LongName = recipeItem.title, ShortName = recipeItem.title};
                        recipeGroup.Add(item);
                        recipeGroups.Add(recipeGroup);
                        recipeGroupIds.Add(item.recipeId);
                        bObtetixnts = true;

                        if (!existingObtetixntsDictionary.ContainsKey(item.Id))
                        {
                            existingObtetixntsDictionary.Add(item.Id, item);
                        }
                    }
                }

                recipeGroups.Sort((a, b) => a.CompareTo(b));
                foreach (ShoppingListModel shoppingList in recipeGroups)
                {
                    string name = "   " + shoppingList.LongName;

                    TodoItem title = new TodoItem()
                    {
                        dividerVisible = true,
                        bigLabelVisible = false, gridVisible = false, Name = name, Done = false,
                        TextDecoration = TextDecorations.None, recipeId = -1, sectionId = -1, todoListId = -1
                    };
                    shoppingListObtetixnts.Add(title);
                    foreach (TodoItem item in shoppingList)
                    {
                        shoppingListObtetixnts.Add(item);
                    }
                }
            }
            else if (((filterType == 0) & (tempList.Count() > 0) & bItems))
            {
                // Rows are bucketed by obtetixntId, used as a string key. The int lists keep order
                // of first appearance and are de-duplicated, so each obtetixnt yields one merged
                // line per Done state.
                List<int> listObtetixntsDone = new List<int>();
                List<int> listObtetixntsNotDone = new List<int>();
                foreach (TodoItem item in tempList)
                {
                    if (item.Done)
                    {
                        if (!dictionaryDone.ContainsKey(item.obtetixntId.ToString()))
                        {
                            dictionaryDone.Add(item.obtetixntId.ToString(), new List<TodoItem>());
                        }

                        dictionaryDone[item.obtetixntId.ToString()].Add(item);
                        listObtetixntsDone.Add(item.obtetixntId);
                    }
                    else
                    {
                        if (!dictionaryNotDone.ContainsKey(item.obtetixntId.ToString()))
                        {
                            dictionaryNotDone.Add(item.obtetixntId.ToString(), new List<TodoItem>());
                        }

                        dictionaryNotDone[item.obtetixntId.ToString()].Add(item);
                        listObtetixntsNotDone.Add(item.obtetixntId);
                    }
                }

                listObtetixntsDone = listObtetixntsDone.Distinct().ToList();
                listObtetixntsNotDone = listObtetixntsNotDone.Distinct().ToList();

                foreach (int obtetixntId in listObtetixntsDone)
                {
                    List<TodoItem> obtetixntItems = dictionaryDone[obtetixntId.ToString()];
                    if (obtetixntItems.Count() > 0)
                    {
                        TodoItem temp = (obtetixntItems[0].Clone() as TodoItem);
                        temp.Id = "DONE-" + obtetixntId;
                        temp.obtetixntId = obtetixntId;
                        temp.obtetixntAmount = 0;

                        foreach (TodoItem item in obtetixntItems)
                        {
                            // Name is rebuilt on every pass, so the final text uses the running
                            // total, the last row's ServingType and the looked-up name. For
                            // example, amounts 1.5 and 2 with "cup" give "3.5 cup " plus the name.
                            // The 0.# format shows a total of 3 as "3", and a total of 0 shows the
                            // name alone.
                            temp.obtetixntAmount += item.obtetixntAmount;
                            MasterObtetixntDetails mobtetixnt =
                                ObtetixntsDataSource.getObtetixnt(item.obtetixntId);

                            if (temp.obtetixntAmount > 0)
                            {
                                temp.Name = String.Format("{0:0.#} ", temp.obtetixntAmount) + item.ServingType + " " +
                                            mobtetixnt.name;
                            }
                            else
                            {
                                temp.Name = mobtetixnt.name;
                            }
                        }

                        shoppingListObtetixnts.Add(temp);
                        bObtetixnts = true;
                    }
                }

                foreach (int obtetixntId in listObtetixntsNotDone)
                {
                    List<TodoItem> obtetixntItems = dictionaryNotDone[obtetixntId.ToString()];
                    if (obtetixntItems.Count() > 0)
                    {
                        TodoItem temp = (obtetixntItems[0].Clone() as TodoItem);
                        temp.Id = "NOTDONE-" + obtetixntId;
                        temp.obtetixntId = obtetixntId;
                        temp.obtetixntAmount = 0;

                        foreach (TodoItem item in obtetixntItems)
                        {
                            temp.obtetixntAmount += item.obtetixntAmount;
                            MasterObtetixntDetails mobtetixnt =
                                ObtetixntsDataSource.getObtetixnt(item.obtetixntId);

                            if (temp.obtetixntAmount > 0)
                            {
                                temp.Name = String.Format("{0:0.#} ", temp.obtetixntAmount) + item.ServingType + " " +
                                            mobtetixnt.name;
                            }
                            else
                            {
                                temp.Name = mobtetixnt.name;
                            }
                        }

                        // A row already holding the same Id is replaced in place, keeping its
                        // position; otherwise the merged line is appended.
                        bool found = false;
                        var count = 0;
                        foreach (TodoItem item in shoppingListObtetixnts)
                        {
                            if (item.Id == temp.Id)
                            {
                                shoppingListObtetixnts[count] = temp;
                                found = true;
                                break;
                            }

                            count++;
                        }

                        if (!found)
                        {
                            shoppingListObtetixnts.Add(temp);
                        }

                        bObtetixnts = true;
                    }
                }
            }

            if (!bObtetixnts & bItems)
            {
                TodoItem temp = new TodoItem()
                {
                    dividerVisible = false,
                    bigLabelVisible = true, gridVisible = false, Name = "No recipes added.", Done = false,
                    TextDecoration = TextDecorations.None, recipeId = -1, sectionId = -1, todoListId = -1
                };
                shoppingListObtetixnts.Add(temp);
            }
            else if (bObtetixnts)
            {
                // Index 0 exists here because bObtetixnts is set only after a row has been added.
                TodoItem temp = shoppingListObtetixnts[0];
                if (temp.recipeId == -1 && temp.sectionId == -1 && temp.todoListId == -1 && temp.bigLabelVisible)
                    shoppingListObtetixnts.Remove(temp);
            }

            // This section has no heading step, so the placeholder renders as a list item.
            // bPersonal is likewise set only after an Add.
            if (!bPersonal & bItems)
            {
                TodoItem temp = new TodoItem()
                {
                    dividerVisible = false,
                    bigLabelVisible = true, gridVisible = false, Name = "No personal items added.", Done = false,
                    TextDecoration = TextDecorations.None, recipeId = -1, sectionId = -1, todoListId = -1
                };
                shoppingListPersonal.Add(temp);
            }
            else if (bPersonal)
            {
                TodoItem temp = shoppingListPersonal[0];
                if (temp.recipeId == -1 && temp.sectionId == -1 && temp.todoListId == -1 && temp.bigLabelVisible)
                    shoppingListPersonal.Remove(temp);
            }

            // Personal rows have recipeId 0 or -1, so CompareTo orders them by name.
            ExtensionMethods.Sort(shoppingListPersonal, (a, b) => a.CompareTo(b));
            // bInList tracks an open ul: a heading row closes it, the next normal row opens one,
            // and it is closed after the loop. Done rows are struck through and prefixed with a
            // check mark.
            string retString = "<h1>Obtetixnts</h1>";
            bool bInList = false;
            foreach (TodoItem item in shoppingListObtetixnts)
            {
                if (item.todoListId == -1)
                {
                    // recipe title
                    if (bInList == true)
                    {
                        retString += "</ul>";
                    }

                    retString += "<h2>" + item.Name + "</h2>";
                    bInList = false;
                }
                else
                {
                    if (bInList == false)
                    {
                        retString += "<ul>";
                        bInList = true;
                    }

                    if (item.Done)
                    {
                        retString += "<li><strike>✓" + item.Name + "</strike></li><br>";
                    }
                    else
                    {
                        retString += "<li>" + item.Name + "</li><br>";
                    }
                }
            }

            if (bInList == true)
            {
                retString += "</ul>";
                bInList = false;
            }


            // bInList was reset by the closing step above, so the personal rows open one list of
            // their own.
            retString += "<h1>Personal Items</h1>";

            foreach (TodoItem item in shoppingListPersonal)
            {
                if (bInList == false)
                {
                    retString += "<ul>";
                    bInList = true;
                }

                if (item.Done)
                {
                    retString += "<li><strike>✓" + item.Name + "</strike></li><br>";
                }
                else
                {
                    retString += "<li>" + item.Name + "</li><br>";
                }
            }

            if (bInList == true)
            {
                retString += "</ul>";
                bInList = false;
            }

            retString +=
                "<br><br><h3><b>Generated by ZennoVex app available on Android & iOS <a href='http://www.cookingapp.example'>www.cookingapp.example</a></b></h3>";
            return retString;
        }

        /// <summary>
        /// The list comes from shallow clones, so callers can change display flags without touching
        /// the cached rows. Order follows dictionary enumeration.
        /// </summary>
        public List<TodoItem> GetLatestList()
        {
            List<TodoItem> list = new List<TodoItem>();
            mainDictionary = App.ParseMethods.GetLatestShoppingList();

            foreach (KeyValuePair<string, TodoItem> pair in mainDictionary)
            {
                TodoItem item = pair.Value;
                list.Add((TodoItem) item.Clone());
            }

            return list;
        }

        /// <summary>
        /// Reads only the last loaded cache and returns the cached instance itself, not a clone. An
        /// unknown Id yields null, and a null Id throws ArgumentNullException.
        /// </summary>
        public TodoItem getItem(string Id)
        {
            if (mainDictionary.ContainsKey(Id)) return mainDictionary[Id];
            return null;
        }

        /// <summary>
        /// Reloads the cache, then returns the first cached row matching both ids, or null. If
        /// several match, the one returned depends on enumeration order.
        /// </summary>
        public TodoItem getShoppingId(int recipeId, int obtetixntId)
        {
            mainDictionary = App.ParseMethods.GetLatestShoppingList();
            foreach (KeyValuePair<string, TodoItem> pair in mainDictionary)
            {
                TodoItem item = pair.Value;
                if ((item.recipeId == recipeId) && (item.obtetixntId == obtetixntId))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// An item without an Id gets a new GUID through the Id setter, so bound views are
        /// notified. The item then replaces any cache entry under that key and is passed to
        /// StoreTodoItem.
        /// </summary>
        public void SaveTaskAsync(TodoItem item)
        {
            if (item.Id == null || item.Id == string.Empty)
            {
                Guid g = Guid.NewGuid();
                item.Id = g.ToString();
            }

            mainDictionary[item.Id] = item;
            App.ParseMethods.StoreTodoItem(item);
        }

        /// <summary>
        /// This overload removes only the cache entry and leaves the store alone; an unknown id is
        /// ignored.
        /// </summary>
        public void DeleteTaskAsync(string id)
        {
            mainDictionary.Remove(id);
        }

        /// <summary>
        /// Removes the item from the cache by item.Id, then asks App.ParseMethods to delete it from
        /// the store.
        /// </summary>
        public void DeleteTaskAsync(TodoItem item)
        {
            mainDictionary.Remove(item.Id);
            App.ParseMethods.DeleteTodoItem(item);
        }
    }
}
