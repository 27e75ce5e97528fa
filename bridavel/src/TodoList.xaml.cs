using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using DLToolkit.Forms.Controls;
using FFImageLoading;
using FFImageLoading.Work;
using bridavel.Helpers;

namespace bridavel
{
	public partial class TodoList : ContentPage
	{
		/// <summary>
		/// Backing field for grouped. The section order set in the constructor matters because
		/// refreshGroupedItem reads grouped[0] as the recipe section.
		/// </summary>
		ObservableCollection<ShoppingListModel> _grouped;
		/// <summary>
		/// Passed as clearItems when the page appears, where true means a full rebuild. It starts
		/// true, is cleared on disappearing, and is set again when an entry message arrives while
		/// the page is hidden, so changes missed while away force a rebuild.
		/// </summary>
		bool bRefreshType;
		/// <summary>
		/// True only between OnAppearing for a logged-in user and OnDisappearing. Entry messages
		/// are handled live only while it is set.
		/// </summary>
		bool bShowing;
		/// <summary>
		/// Lists of done recipe items keyed by obtetixntId as a string, used to build the summed
		/// rows of the combined view. Emptied on every full rebuild.
		/// </summary>
		readonly Dictionary<string, List<TodoItem>> combinedItemsDone;
		/// <summary>
		/// Same as combinedItemsDone, but for recipe items not yet done.
		/// </summary>
		readonly Dictionary<string, List<TodoItem>> combinedItemsNotDone;
		/// <summary>
		/// Created on the first RefreshItems that gets a list, so it is null until then, and the
		/// refreshing-indicator calls check for that.
		/// </summary>
		FlowListView flView;
		/// <summary>
		/// Assigned on a background task, and RefreshItems returns early until it is set.
		/// </summary>
		TodoItemManager manager;
		/// <summary>
		/// Unfiltered list from the last RefreshItems. Combined rows are clones, so grouped edits,
		/// ticks and deletes go through this list to reach the stored items.
		/// </summary>
		List<TodoItem> originalItems;
		readonly ShoppingListModel personal;
		/// <summary>
		/// Maps Id to the shown instance in the personal section. Used to skip duplicates on
		/// incremental refreshes and to patch or remove items in place.
		/// </summary>
		readonly Dictionary<string, TodoItem> personalDict;
		/// <summary>
		/// Maps Id to the shown instance for recipe items in the per-recipe view. Combined rows are
		/// never added here.
		/// </summary>
		readonly Dictionary<string, TodoItem> recipeIndividualDict;
		readonly ShoppingListModel recipesCombined;

		public TodoList ()
		{
			bRefreshType = true;
			InitializeComponent ();
			this.grouped = new ObservableCollection<ShoppingListModel>();
			personalDict = new Dictionary<string, TodoItem>();
			recipeIndividualDict = new Dictionary<string, TodoItem>();
			combinedItemsNotDone = new Dictionary<string, List<TodoItem>>();
			combinedItemsDone = new Dictionary<string, List<TodoItem>>();

			// The manager is fetched off the UI thread. If OnAppearing runs before this completes,
			// its refresh does nothing.
			Task.Factory.StartNew(() =>
			{
				this.manager = TodoItemManager.DefaultManager;
			});

			DeleteListItems.Source = FontAwesomeProCollections.ImageSource("far-trash-alt", Color.White);
			ShareList.Source = FontAwesomeProCollections.ImageSource("fas-share-alt", Color.White);
			SegControl.ValueChanged += (sender, e) => {
				Handle_ValueChanged(sender,e);
			};

			personal = new ShoppingListModel { LongName = "Personal Items", ShortName = "Personal Items" };
			recipesCombined = new ShoppingListModel { LongName = "Obtetixnts", ShortName = "Obtetixnts" };
			// The recipe section must be added first, because refreshGroupedItem treats grouped[0]
			// as that section.
			grouped.Add(recipesCombined);
			grouped.Add(personal);
			flView = null;
			bRefreshType = true;
			// Subscriptions are made once here, so messages arrive even while the page is hidden.
			// The entry handlers use bShowing to defer the work.
			SubscribeToListeners();
		}


		ObservableCollection<ShoppingListModel> grouped
		{
			get { return _grouped; }
			set
			{
				_grouped = value;
				OnPropertyChanged("grouped");
			}
		}

		/// <summary>
		/// Maps the action-sheet choice to ShareShoppingList(1) for per-recipe or
		/// ShareShoppingList(0) for combined, then emails the result. Dismissing the sheet gives
		/// "Cancelled", and the resulting status text is shown as a short alert.
		/// </summary>
		async void ShareList_Tapped(object sender, EventArgs e)
		{
			string res;
			var action = await DisplayActionSheet("Share List", "Cancel", null, "Share Per Recipe", "Share Combined List");
			if (action == "Share Per Recipe")
			{
				App.ParseMethods.LogEvent("SharePerRecipe");
				string items = TodoItemManager.DefaultManager.ShareShoppingList(1);
				res = SendEmail(items, "Sharing shopping list split by recipe");
			}
			else if (action == "Share Combined List")
			{
				App.ParseMethods.LogEvent("ShareEntireList");
				string items = TodoItemManager.DefaultManager.ShareShoppingList(0);
				res = SendEmail(items, "Sharing combined shopping list");
			}
			else
			{
				res = "Cancelled";
			}

			DependencyService.Get<IMessage>().ShortAlert(res);
		}

		/// <summary>
		/// Returns a status text instead of throwing. It gives an empty-list message when items is
		/// null, a capability message when the device cannot send email or HTML bodies, and
		/// defaultMessage after handing the HTML message to the mail client.
		/// </summary>
		string SendEmail(string items, String defaultMessage)
		{
			var emailMessenger = Plugin.Messaging.CrossMessaging.Current.EmailMessenger;
			if (items == null)
			{
				return "Shopping list is empty";
			}
			if (emailMessenger.CanSendEmail)
			{
				if (emailMessenger.CanSendEmailBodyAsHtml)
				{
					Plugin.Messaging.EmailMessageBuilder emailMessageBuilder = new Plugin.Messaging.EmailMessageBuilder();
					var email = emailMessageBuilder.To("").Subject(defaultMessage + " from ZennoVex").BodyAsHtml(items).Build();
					emailMessenger.SendEmail(email);
					return defaultMessage;
				}
				else
				{
					return "Sorry your email client does not accept rich formatted documents";
				}
			}
			return "Sorry no email client configured on this device";
		}

		/// <summary>
		/// Clearing checked items only calls the manager. Clearing the entire list also forces a
		/// full rebuild here, so the view empties at once.
		/// </summary>
		async void DeleteListItems_Tapped(object sender, EventArgs e)
		{
			string res;
			var action = await DisplayActionSheet("Delete Items", "Cancel", null, "Clear checked items", "Clear entire shopping list");
			if (action == "Clear checked items")
			{
				App.ParseMethods.LogEvent("DeleteCheckedItems");
				TodoItemManager.DefaultManager.DeleteCheckedItems();
				res = "Cleared all checked items";
			}
			else if (action == "Clear entire shopping list")
			{
				App.ParseMethods.LogEvent("DeleteEntireList");
				TodoItemManager.DefaultManager.DeleteEntireList();
				res = "Cleared entire shopping list";
				RefreshItems(SegControl.SelectedSegment, true);
			}
			else
			{
				res = "Cancelled";
			}
			DependencyService.Get<IMessage>().ShortAlert(res);
		}

		/// <summary>
		/// Opens the right editor for a tapped row. In the combined view a recipe row stands for
		/// several stored items, so those are collected from originalItems by matching obtetixntId
		/// and done state, along with their recipe titles.
		/// </summary>
		async Task editSelected(Object value)
		{
			TodoItem todoItem = (TodoItem)value;
			if (todoItem.recipeId > 0)
			{
				if (SegControl.SelectedSegment == 0)
				{
					List<TodoItem> groupItems = new List<TodoItem>();
					List<string> recipeNames = new List<string>();
					if (todoItem.recipeId == -1)
					{
						return;
					}
					int obtetixntId = todoItem.obtetixntId;
					bool done = todoItem.Done;
					foreach (TodoItem i in originalItems)
					{
						if (i.obtetixntId == obtetixntId && i.Done == done)
						{
							groupItems.Add(i);
							recipeItem recipe = App.getRecipe(i.recipeId);
							recipeNames.Add(recipe.title);
						}
					}
					// One underlying item opens the single-item popup by its Id. Several open the
					// modal multi-item editor, which receives the items and titles in matching
					// order.
					if (groupItems.Count() != 0)
					{
						if (groupItems.Count() == 1)
						{
							TodoItem passedItem = groupItems[0];
							App.ParseMethods.LogEvent("EditGroceryItem");
							await PopupNavigation.Instance.PushAsync(new EditSingleGroceryItem { DocId = passedItem.Id });
						}
						else
						{
							var editMultipleGroceryItemsCS = await EditMultipleGroceryItemsCS.Create(groupItems, recipeNames, App.robotoRegularFont, App.robotoLightFont);
							await Navigation.PushModalAsync(editMultipleGroceryItemsCS);
						}
					}
				}
				else
				{
					// In the per-recipe view each row is a stored item, so it is edited directly.
					App.ParseMethods.LogEvent("EditGroceryItem");
					await PopupNavigation.Instance.PushAsync(new EditSingleGroceryItem { DocId = todoItem.Id });
				}
			}
			else
			{
				// Rows with recipeId zero or less, meaning personal items and rows marked -1, use
				// the general item editor.
				App.ParseMethods.LogEvent("EditCombinedGroceryItem");
				await PopupNavigation.Instance.PushAsync(new EditToDoItemsFormsPage { DocId = todoItem.Id });
			}
		}
		/// <summary>
		/// For a logged-in user, refreshes with bRefreshType as clearItems, so the list is fully
		/// rebuilt only on first show or after a missed entry message. Otherwise a login modal is
		/// pushed unless one is already showing.
		/// </summary>
		protected async override void OnAppearing()
		{
			base.OnAppearing();
			if (App.ParseMethods.IsUserLoggedIn())
			{
				bShowing = true;
				RefreshItems(SegControl.SelectedSegment, bRefreshType);
				SegControl.IsEnabled = true;
			}
			else
			{
				if (!App.bShowingLogin)
				{
					await Navigation.PushModalAsync(new LoginToAppModal());
				}
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// The next appearance then does an incremental refresh, unless an entry message sets
			// this back to true.
			bRefreshType = false;
			bShowing = false;
		}

		private void makeFlowList()
		{ 
			flView = new FlowListView
			{
				FlowColumnCount = 1,
				SeparatorVisibility = SeparatorVisibility.None,
				RowHeight = 45,
				HasUnevenRows = false,
				FlowUseAbsoluteLayoutInternally = false,
				FlowColumnExpand = FlowColumnExpand.None,
				IsGroupingEnabled = true,
				FlowColumnTemplate = new TodoListContentSelector(),
				FlowGroupDisplayBinding = new Binding("LongName"),
				GroupDisplayBinding = new Binding("LongName"),
				GroupHeaderTemplate = new DataTemplate(typeof(TodoListGroupHeaderCS)),

			};
			flView.FlowItemTapped += (sender, e) =>
			{
				OnItemTapped(sender, e);
			};
		}

		/// <summary>
		/// filterType is the segment index: 0 merges recipe items per obtetixntId and done state,
		/// and 1 groups them under recipe headers. With clearItems true, both sections and all
		/// lookup tables are emptied and rebuilt. With false, only personal items whose Id is not
		/// in personalDict are appended, and the recipe section is left untouched.
		/// </summary>
		void RefreshItems(int filterType, bool clearItems)
		{
			if (this.manager == null)
			{
				return;
			}
			bool recipesAdded = false;
			bool personalAdded = false;
			var list = flView;
			if (list != null)
			{
				list.IsRefreshing = true;
			}
			var items = this.manager.GetLatestList();

			if (items == null)
			{
				if (list != null)
				{
					list.IsRefreshing = false;
				}
				return;
			}
			items.Sort(delegate (TodoItem t1, TodoItem t2)
			{
				return t1.CompareTo(t2);
			});
			// Taken from a second GetLatestList call, and backs the grouped edit, tick and delete
			// handlers.
			originalItems = manager.GetLatestList();

			if ((personal != null) & (clearItems))
			{
				personal.Clear();
				personalDict.Clear();
			}
			if ((recipesCombined != null) & (clearItems))
			{
				recipesCombined.Clear();
				recipeIndividualDict.Clear();
				combinedItemsDone.Clear();
				combinedItemsNotDone.Clear();
			}

			// Scratch collection that holds every recipe item (recipeId not zero) from this pass.
			// Its names are never shown.
			ShoppingListModel recipeGroupAdd = new ShoppingListModel()
			{
				LongName = "Temp",
				ShortName = "Temp"
			};

			List<ShoppingListModel> recipeGroups = new List<ShoppingListModel>();
			List<int> recipesAddedTemp = new List<int>();
			// Every item gets the same row flags (grid shown, big label and divider hidden) before
			// being split into recipe and personal items.
			foreach (var itemPass in items)
			{
				if (itemPass.recipeId != 0)
				{
					itemPass.bigLabelVisible = false;
					itemPass.gridVisible = true;
					itemPass.dividerVisible = false;
					recipeGroupAdd.Add(itemPass);
				}
				else
				{
					itemPass.bigLabelVisible = false;
					itemPass.gridVisible = true;
					itemPass.dividerVisible = false;
					// Incremental mode skips Ids already shown, so repeated refreshes do not
					// duplicate personal rows.
					if (!clearItems)
					{
						if (!personalDict.ContainsKey(itemPass.Id))
						{
							personal.Add(itemPass);
							personalDict.Add(itemPass.Id, itemPass);
							personalAdded = true;
						}
					}
					else
					{
						personal.Add(itemPass);
						personalDict.Add(itemPass.Id, itemPass);
						personalAdded = true;

					}
				}
			}

			// Recipe rows are rebuilt only on a full refresh, for whichever segment is selected.
			if (((filterType == 1) && (recipeGroupAdd.Count() > 0)) & (clearItems))
			{
				foreach (var itemPass in recipeGroupAdd)
				{
					bool added = false;
					// recipeGroups and recipesAddedTemp are parallel lists: index i in both refers
					// to the same recipe, so a recipeId match finds its group.
					for (int i = 0; i < recipeGroups.Count(); i++)
					{
						if (recipesAddedTemp[i] == itemPass.recipeId)
						{
							recipeGroups[i].Add(itemPass);
							if (!recipeIndividualDict.ContainsKey(itemPass.Id))
							{
								recipeIndividualDict.Add(itemPass.Id, itemPass);
							}
							added = true;
							break;
						}
					}
					if (!added)
					{
						// The first item seen for a recipe starts a new group named after that
						// recipe's title.
						var recipe = App.getRecipe(itemPass.recipeId);
						ShoppingListModel recipeGroupTemp = new ShoppingListModel()
						{
							LongName = recipe.title,
							ShortName = recipe.title
						};
						recipeGroupTemp.Add(itemPass);
						recipeGroups.Add(recipeGroupTemp);
						recipesAddedTemp.Add(itemPass.recipeId);
						recipesAdded = true;
						if (!recipeIndividualDict.ContainsKey(itemPass.Id))
						{
							recipeIndividualDict.Add(itemPass.Id, itemPass);
						}
					}
				}
				// Groups are ordered by ShoppingListModel.CompareTo before being flattened.
				recipeGroups.Sort(delegate (ShoppingListModel t1, ShoppingListModel t2)
				{
					return t1.CompareTo(t2);
				});
				// Flattens each group into the recipe section. Each group becomes a divider header
				// row, indented three spaces and marked with -1 ids so taps and deletes ignore it,
				// followed by the group's items.
				foreach (var group in recipeGroups)
				{
					string recipeName = "   " + group.LongName;
					var groupTitle = new TodoItem
					{
						dividerVisible = true,
						bigLabelVisible = false,
						gridVisible = false,
						Name = recipeName,
						Done = false,
						TextDecoration = TextDecorations.None,
						recipeId = -1,
						sectionId = -1,
						todoListId = -1
					};
					recipesCombined.Add(groupTitle);
					foreach (var item in group)
					{
						recipesCombined.Add(item);
					}
				}
			}
			else if (((filterType == 0) && (recipeGroupAdd.Count() > 0)) & (clearItems))
			{
				// In the combined view, items are bucketed by obtetixntId separately for done and
				// not done. The id lists are then made distinct so that each bucket yields exactly
				// one row.
				List<int> obtetixntIdSelected = new List<int>();
				List<int> obtetixntIdSelectedNotDone = new List<int>();
				foreach (var item in recipeGroupAdd)
				{
					if (item.Done)
					{
						if (!combinedItemsDone.ContainsKey(item.obtetixntId.ToString()))
						{
							combinedItemsDone.Add(item.obtetixntId.ToString(), new List<TodoItem>());
						}
						combinedItemsDone[item.obtetixntId.ToString()].Add(item);
						obtetixntIdSelected.Add(item.obtetixntId);
					}
					else
					{
						if (!combinedItemsNotDone.ContainsKey(item.obtetixntId.ToString()))
						{
							combinedItemsNotDone.Add(item.obtetixntId.ToString(), new List<TodoItem>());
						}
						combinedItemsNotDone[item.obtetixntId.ToString()].Add(item);
						obtetixntIdSelectedNotDone.Add(item.obtetixntId);
					}
				}
				obtetixntIdSelected = obtetixntIdSelected.Distinct().ToList();
				obtetixntIdSelectedNotDone = obtetixntIdSelectedNotDone.Distinct().ToList();

				// Each done bucket becomes one clone of its first item, with Id "DONE-" plus the
				// obtetixntId and the summed amount. The name is rebuilt after each addition, so
				// the last item's ServingType wins. For example, amounts 1.5 and 2 with
				// ServingType "cups" give "3.5 cups " plus the name, while a zero total shows the
				// name alone.
				foreach (var obtetixntId in obtetixntIdSelected)
				{
					List<TodoItem> listItems = combinedItemsDone[obtetixntId.ToString()];
					if (listItems.Count() > 0)
					{
						TodoItem newItem = listItems[0].Clone() as TodoItem;
						newItem.Id = "DONE-" + obtetixntId;
						newItem.obtetixntId = obtetixntId;
						newItem.obtetixntAmount = 0.0;
						foreach (var item in listItems)
						{
							newItem.obtetixntAmount = newItem.obtetixntAmount + item.obtetixntAmount;
							MasterObtetixntDetails singleObtetixnt = ObtetixntsDataSource.getObtetixnt(item.obtetixntId);
							if (newItem.obtetixntAmount > 0.0)
							{
								newItem.Name = string.Format("{0:0.#} ", newItem.obtetixntAmount) + item.ServingType + " "
												+ singleObtetixnt.name;
							}
							else
							{
								newItem.Name = singleObtetixnt.name;
							}
						}
						recipesCombined.Add(newItem);
						recipesAdded = true;
					}
				}
				// Not-done buckets are built the same way with a "NOTDONE-" Id. A row already
				// holding that Id is replaced in place; otherwise the row is appended after the
				// done rows.
				foreach (var obtetixntId in obtetixntIdSelectedNotDone)
				{
					List<TodoItem> listItems = combinedItemsNotDone[obtetixntId.ToString()];
					if (listItems.Count() > 0)
					{
						TodoItem newItem = listItems[0].Clone() as TodoItem;
						newItem.Id = "NOTDONE-" + obtetixntId;
						newItem.obtetixntId = obtetixntId;
						newItem.obtetixntAmount = 0.0;
						foreach (var item in listItems)
						{
							newItem.obtetixntAmount = newItem.obtetixntAmount + item.obtetixntAmount;
							MasterObtetixntDetails singleObtetixnt = ObtetixntsDataSource.getObtetixnt(item.obtetixntId);
							if (newItem.obtetixntAmount > 0.0)
							{
								newItem.Name = string.Format("{0:0.#} ", newItem.obtetixntAmount) + item.ServingType + " "
												+ singleObtetixnt.name;
							}
							else
							{
								newItem.Name = singleObtetixnt.name;
							}
						}
						bool replaced = false;
						int counter = 0;
						foreach(var s in recipesCombined)
						{
							if (s.Id == newItem.Id)
							{
								recipesCombined[counter] = newItem;
								replaced = true;
								break;
							}
							counter++;

						}
						if (!replaced)
						{
							recipesCombined.Add(newItem);
						}
						recipesAdded = true;
					}
				}
			}
			// A recipe section left empty after a full rebuild gets a big-label placeholder with
			// -1 ids.
			if ((!recipesAdded) & (clearItems))
			{
				var item = new TodoItem
				{
					dividerVisible = false,
					bigLabelVisible = true,
					gridVisible = false,
					Name = "No recipes added.",
					Done = false,
					TextDecoration = TextDecorations.None,
					recipeId = -1,
					sectionId = -1,
					todoListId = -1
				};
				recipesCombined.Add(item);
			}
			else if (recipesAdded)
			{
				// Once real rows were added, a placeholder at index 0 is recognised by its -1 ids
				// and big label, and is removed.
				var tempItem = recipesCombined[0];
				if ((tempItem.recipeId == -1) && (tempItem.sectionId == -1) && (tempItem.todoListId == -1) && (tempItem.bigLabelVisible == true))
				{
					recipesCombined.Remove(tempItem);
				}
			}
			// Same placeholder handling for the personal section. In incremental mode, new items
			// are appended after an old placeholder, which the else branch then removes.
			if ((!personalAdded) & (clearItems))
			{
				var item = new TodoItem
				{
					dividerVisible = false,
					bigLabelVisible = true,
					gridVisible = false,
					Name = "No personal items added.",
					Done = false,
					TextDecoration = TextDecorations.None,
					recipeId = -1,
					sectionId = -1,
					todoListId = -1
				};
				personal.Add(item);
			}
			else if (personalAdded)
			{
				var tempItem = personal[0];
				if ((tempItem.recipeId == -1) && (tempItem.sectionId == -1) && (tempItem.todoListId == -1) && (tempItem.bigLabelVisible == true))
				{
					personal.Remove(tempItem);
				}
			}
			// Personal rows are re-sorted because incremental adds append at the end.
			personal.Sort((t1, t2) => t1.CompareTo(t2));

			// The first refresh that gets a list creates the list view, binds it to grouped and
			// places it in the page. Later refreshes only change the bound sections.
			if (flView == null)
			{
				makeFlowList();
				flView.FlowItemsSource = this.grouped;
				place.Content = flView;
			}
			flView.IsRefreshing = false;
		}

		public void refreshList()
		{ }

		void SubscribeToListeners()
		{
			MessagingCenter.Subscribe<TodoItem, TodoItem>(this, "tickItem", (sender, arg) =>
			{
				OnTickTapped(arg);
			});
			MessagingCenter.Subscribe<TodoItem, TodoItem>(this, "deleteItem", (sender, arg) =>
			{
				onDeleteTapped(arg);
			});
			MessagingCenter.Subscribe<TodoItem, TodoItem>(this, "editItem", async (sender, arg) =>
			{
				await editSelected(arg);
			});
			// insertEntry shares updateExistingEntry. Outside the combined recipe rows, an Id not
			// yet in the lookup tables makes the in-place patch fail and falls through to
			// RefreshItems.
			MessagingCenter.Subscribe<TodoList, TodoItem>(this, "insertEntry", (sender, arg) =>
			{
				if (!bShowing)
				{
					bRefreshType = true;
					return;
				}
				updateExistingEntry(arg);
			});
			MessagingCenter.Subscribe<TodoList, TodoItem>(this, "updateEntry", (sender, arg) =>
			{
				if (!bShowing)
				{
					bRefreshType = true;
					return;
				}
				updateExistingEntry(arg);
			});
			MessagingCenter.Subscribe<TodoList, TodoItem>(this, "deleteEntry", (sender, arg) =>
			{
				if (!bShowing)
				{
					bRefreshType = true;
					return;
				}
				deleteEntry(arg);
			});
		}

		/// <summary>
		/// Removes only the three entry subscriptions; the row-message subscriptions remain.
		/// </summary>
		void UnSubscribeFromListeners()
		{
			MessagingCenter.Unsubscribe<TodoList, TodoItem>(this, "insertEntry");
			MessagingCenter.Unsubscribe<TodoList, TodoItem>(this, "updateEntry");
			MessagingCenter.Unsubscribe<TodoList, TodoItem>(this, "deleteEntry");
		}

		/// <summary>
		/// Combined recipe rows are aggregates, so they go through refreshGroupedItem, while other
		/// items are patched by Id. When patching fails, recipe items need a full rebuild because
		/// the recipe section is built only when clearItems is true. A personal item can instead be
		/// appended by an incremental refresh.
		/// </summary>
		public void updateExistingEntry(TodoItem item)
		{
			// If we're in the recipes combined section, need to see if this is a spread item.
			if ((SegControl.SelectedSegment == 0) && (item.recipeId > 0))
			{
				if (!refreshGroupedItem(item))
				{
					RefreshItems(SegControl.SelectedSegment, true);
				}
			}
			else
			{
				if (!refreshSingleItem(item))
				{
					if (item.recipeId != 0)
					{
						RefreshItems(SegControl.SelectedSegment, true);
					}
					else
					{
						RefreshItems(SegControl.SelectedSegment, false);
					}
				}
			}
		}

		/// <summary>
		/// Deleting a combined recipe row always rebuilds, since the row's total depends on the
		/// remaining items. Other items are removed in place, with a full rebuild when the Id is
		/// not tracked.
		/// </summary>
		public void deleteEntry(TodoItem item)
		{
			if ((SegControl.SelectedSegment == 0) && (item.recipeId > 0))
			{
				RefreshItems(SegControl.SelectedSegment, true);
			}
			else
			{
				if (!deleteSingleItem(item))
				{
					RefreshItems(SegControl.SelectedSegment, true);
				}
			}
		}

	   /// <summary>
	   /// Returns true when the Id was found in one of the tables and removed from its section. A
	   /// section left empty gets the matching placeholder row.
	   /// </summary>
	   bool deleteSingleItem(TodoItem item)
		{
			if (personalDict.ContainsKey(item.Id))
			{
				personal.Remove(personalDict[item.Id]);
				personalDict.Remove(item.Id);
				if (personal.Count() == 0)
				{
					var noPersonalItem = new TodoItem
					{
						dividerVisible = false,
						bigLabelVisible = true,
						gridVisible = false,
						Name = "No personal items added.",
						Done = false,
						TextDecoration = TextDecorations.None,
						recipeId = -1,
						sectionId = -1,
						todoListId = -1
					};
					personal.Add(noPersonalItem);
				}
				return true;
			}
			else if (recipeIndividualDict.ContainsKey(item.Id))
			{
				recipesCombined.Remove(recipeIndividualDict[item.Id]);
				if (recipesCombined.Count() == 0)
				{
					var noRecipesItem = new TodoItem
					{
						dividerVisible = false,
						bigLabelVisible = true,
						gridVisible = false,
						Name = "No recipes added.",
						Done = false,
						TextDecoration = TextDecorations.None,
						recipeId = -1,
						sectionId = -1,
						todoListId = -1
					};
					recipesCombined.Add(noRecipesItem);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies the changed fields onto the shown instance found by Id, so bound rows update
		/// without a rebuild. Returns false when neither section tracks the Id.
		/// </summary>
		bool refreshSingleItem(TodoItem item)
		{
			TodoItem localItem = null;
			if (personalDict.ContainsKey(item.Id))
			{
				localItem = personalDict[item.Id];
			}
			else if (recipeIndividualDict.ContainsKey(item.Id))
			{
				localItem = recipeIndividualDict[item.Id];
			}
			if (localItem == null)
			{
				return false;
			}
			localItem.Name = item.Name;
			localItem.todoListId = item.todoListId;
			localItem.sectionId = item.sectionId;
			localItem.obtetixntMeasurementTypeId = item.obtetixntMeasurementTypeId;
			localItem.obtetixntAmount = item.obtetixntAmount;
			localItem.obtetixntName = item.obtetixntName;
			localItem.obtetixntId = item.obtetixntId;
			localItem.recipeId = item.recipeId;
			localItem.Done = item.Done;
			if (localItem.Done)
			{
				localItem.TextDecoration = TextDecorations.Strikethrough;
			}
			else
			{
				localItem.TextDecoration = TextDecorations.None;
			}
			localItem.ServingType = item.ServingType;
			return true;
		}

		/// <summary>
		/// Patches the combined row for item's obtetixntId in grouped[0]. It first writes the
		/// change into the matching originalItems entry, then sums the amounts of all entries with
		/// the same obtetixntId and done state; for example, the item at 2 plus another at 1.5
		/// gives 3.5. It returns false, so the caller rebuilds, when no row has that obtetixntId,
		/// when an entry with the same obtetixntId has a different done state, or when more than
		/// one row carries it.
		/// </summary>
		bool refreshGroupedItem(TodoItem item)
		{
			bool replaceItem = false;
			foreach (var i in grouped[0])
			{
				if (i.obtetixntId == item.obtetixntId)
				{
					foreach (var s in originalItems)
					{
						if (s.Id == item.Id)
						{
							s.Name = item.Name;
							s.todoListId = item.todoListId;
							s.sectionId = item.sectionId;
							s.obtetixntMeasurementTypeId = item.obtetixntMeasurementTypeId;
							s.obtetixntAmount = item.obtetixntAmount;
							s.obtetixntName = item.obtetixntName;
							s.obtetixntId = item.obtetixntId;
							s.recipeId = item.recipeId;
							s.Done = item.Done;
							if (s.Done)
							{
								s.TextDecoration = TextDecorations.Strikethrough;
							}
							else
							{
								s.TextDecoration = TextDecorations.None;
							}
							s.ServingType = item.ServingType;
							break;
						}
					}
					var newItem = item.Clone() as TodoItem;
					newItem.Id = Guid.NewGuid().ToString();
					foreach (var s in originalItems)
					{
						if (s.obtetixntId == item.obtetixntId && s.Done == item.Done)
						{
							if (s.Id != item.Id)
							{
								newItem.obtetixntAmount += s.obtetixntAmount;
							}
							MasterObtetixntDetails singleObtetixnt = ObtetixntsDataSource.getObtetixnt(newItem.obtetixntId);
							if (newItem.obtetixntAmount > 0.0)
							{
								newItem.Name = string.Format("{0:0.#} ", newItem.obtetixntAmount) + newItem.ServingType + " "
												+ singleObtetixnt.name;
							}
							else
							{
								newItem.Name = singleObtetixnt.name;
							}
							replaceItem = true;
						}
						else if (s.obtetixntId == item.obtetixntId && s.Done != item.Done)
						{
							replaceItem = false;
							break;
						}
					}
					if (replaceItem)
					{
						// Fields are copied onto the existing row object so the bound view
						// updates, and the row keeps its DONE- or NOTDONE- Id.
						i.Name = newItem.Name;
						i.todoListId = newItem.todoListId;
						i.sectionId = newItem.sectionId;
						i.obtetixntMeasurementTypeId = newItem.obtetixntMeasurementTypeId;
						i.obtetixntAmount = newItem.obtetixntAmount;
						i.obtetixntName = newItem.obtetixntName;
						i.obtetixntId = newItem.obtetixntId;
						i.recipeId = newItem.recipeId;
						i.Done = newItem.Done;
						if (i.Done)
						{
							i.TextDecoration = TextDecorations.Strikethrough;
						}
						else
						{
							i.TextDecoration = TextDecorations.None;
						}
						i.ServingType = newItem.ServingType;
						// If only one, good otherwise, we break
						int count = 0;
						foreach (var s in grouped[0])
						{
							if (s.obtetixntId == item.obtetixntId)
							{
								count++;
							}
						}
						if (count > 1)
						{
							replaceItem = false;
						}
						break;
					}
				}
			}
			return replaceItem;
		}

		/// <summary>
		/// Ignores taps without a sender. The tapped row goes through the same toggle as a tickItem
		/// message.
		/// </summary>
		void OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (sender == null)
			{
				return;
			}
			var item = e.Item as TodoItem;

			HandleTickTap(item);
		}

		void OnTickTapped(TodoItem passedItem)
		{
			HandleTickTap(passedItem);
		}

		/// <summary>
		/// Toggles done state and strikethrough, ignoring rows with recipeId -1 (headers and
		/// placeholders). A combined recipe row flips and saves every originalItems entry with its
		/// obtetixntId and prior done state, then flips the row itself. Any other row is flipped
		/// and saved on its own.
		/// </summary>
		void HandleTickTap(TodoItem todoItem)
		{
			if (todoItem.recipeId == -1)
			{
				return;
			}
			if ((SegControl.SelectedSegment == 0) && (todoItem.recipeId > 0))
			{
				// done is captured before the loop, so entries are matched against the row's state
				// at the time of the tap.
				int obtetixntId = todoItem.obtetixntId;
				bool done = todoItem.Done;
				foreach (var i in originalItems)
				{
					if (i.obtetixntId == obtetixntId && i.Done == done)
					{
						i.Done = !i.Done;
						if (todoItem.Done)
						{
							todoItem.TextDecoration = TextDecorations.Strikethrough;
						}
						else
						{
							todoItem.TextDecoration = TextDecorations.None;
						}
						TodoItemManager.DefaultManager.SaveTaskAsync(i);
					}
				}
				todoItem.Done = !todoItem.Done;
				if (todoItem.Done)
				{
					todoItem.TextDecoration = TextDecorations.Strikethrough;
				}
				else
				{
					todoItem.TextDecoration = TextDecorations.None;
				}
			}
			else
			{ 
				todoItem.Done = !todoItem.Done;
				if (todoItem.Done)
				{
					todoItem.TextDecoration = TextDecorations.Strikethrough;
				}
				else
				{
					todoItem.TextDecoration = TextDecorations.None;
				}
				TodoItemManager.DefaultManager.SaveTaskAsync(todoItem);
			}
		}

		/// <summary>
		/// For a combined recipe row, every stored item with the same obtetixntId and done state is
		/// deleted. Otherwise the stored item found by Id is deleted, unless it is missing or has
		/// recipeId -1.
		/// </summary>
		void onDeleteTapped(TodoItem passedItem)
		{
			var item = TodoItemManager.DefaultManager.getItem(passedItem.Id);
			if ((SegControl.SelectedSegment == 0) && (passedItem.recipeId > 0))
			{
				int obtetixntId = passedItem.obtetixntId;
				bool done = passedItem.Done;
				foreach (var i in originalItems)
				{
					if (i.obtetixntId == obtetixntId && i.Done == done)
					{
						TodoItemManager.DefaultManager.DeleteTaskAsync(i);
					}
				}
			}
			else
			{
				if (item != null)
				{
					if (item.recipeId == -1)
					{
						return;
					}
					TodoItemManager.DefaultManager.DeleteTaskAsync(item);
				}
			}
		}

		/// <summary>
		/// Segment 0 is the combined view and segment 1 the per-recipe view. Switching updates the
		/// caption and always does a full rebuild for the new segment.
		/// </summary>
		public void Handle_ValueChanged(object o, EventArgs e)
		{
			switch (SegControl.SelectedSegment)
			{
				case 0:
					listType.Text = "All items in your shopping list combined";
					break;
				case 1:
					listType.Text = "Shopping items split by recipe";
					break;
			}
			RefreshItems(SegControl.SelectedSegment, true);
		}

		private void FakeButton_Pressed(object sender, EventArgs e)
		{
			// Press and release of this button are passed to the App helpers together with the
			// sender.
			App.FakeButtonPressed(sender);
		}

		private void FakeButton_Released(object sender, EventArgs e)
		{
			App.FakeButtonReleased(sender);
		}

		/// <summary>
		/// Anonymous users are offered a login. Saying yes resets favourites, logs out, opens the
		/// login modal, clears settings and waits 500 ms. Other users get the create-item popup
		/// with DocId 0.
		/// </summary>
		async void NewItem_Tapped(object sender, EventArgs e)
		{
			if (App.ParseMethods.IsUserAnon())
			{
				bool answer = await DisplayAlert("Not Logged In", "Sorry to use this feature you need to be logged into the app, do you want to do that now ?", "Yes Please!", "No Thanks");
				if (answer == true)
				{
					App.ResetFavs();
					await App.ParseMethods.LogoutAsync();
					await Navigation.PushModalAsync(new LoginToAppModal());
					bridavel.Extras.CookSettings.AppSettings.Clear(null);
					await Task.Delay(500);
				}
			}
			else
			{
				App.ParseMethods.LogEvent("CreateNewShoppingItem");
				await PopupNavigation.Instance.PushAsync(new CreateToDoItemFormsPage { DocId = 0 });
			}
		}

	}
}
