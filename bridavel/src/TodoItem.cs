namespace bridavel
{
    using System.ComponentModel;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class TodoItem : INotifyPropertyChanged
    {
        private bool done;
        private string id;

        private double obtetixnt_amount;

        private int obtetixnt_ident;
        private string obtetixnt_Name;
        private int obtetixntMeasurementType_ident;
        private string name;
        private int recipe_ident;
        private int section_ident;
        private string servingType;
        /// <summary>
        /// The three command fields are assigned once in the constructor, and the
        /// *WithParameterCommand properties return them without any change notification.
        /// </summary>
        public ICommand showDeleteCommand;
        public ICommand showEditCommand;
        public ICommand showTickCommand;
        private int todoList_ident;
        private TextDecorations _TextDecoration;

        /// <summary>
        /// Each Command wraps an Action&lt;object&gt;, so whatever object the view passes as the
        /// command parameter becomes the message argument in the handlers below.
        /// </summary>
        public TodoItem()
        {
            this.showDeleteCommand = new Command(this.OnDeleteItem);
            this.showEditCommand = new Command(this.onEditItem);
            this.showTickCommand = new Command(this.onTickItem);
        }

        public ICommand DeleteWithParameterCommand
        {
            get { return showDeleteCommand; }
        }

        public ICommand EditWithParameterCommand
        {
            get { return showEditCommand; }
        }

        public ICommand TickWithParameterCommand
        {
            get { return showTickCommand; }
        }

        public string UserId { get; set; }

        /// <summary>
        /// Every notifying setter raises the event even when the value is unchanged, and bindings
        /// match the string name exactly.
        /// </summary>
        public string Id
        {
            get { return id;}
            set
            {
                this.id = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Id"));
            }
        }

        public string ServingType
        {
            get { return servingType; }
            set
            {
                this.servingType = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ServingType"));
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                this.name = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public bool Done
        {
            get { return done; }
            set
            {
                this.done = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Done"));
            }
        }

        /// <summary>
        /// Elsewhere in the code, 0 marks a personal item, a positive value marks a recipe item,
        /// and -1 marks a heading or placeholder row. The event name keeps the lowercase spelling,
        /// so binding paths must use it.
        /// </summary>
        public int recipeId
        {
            get { return this.recipe_ident; }
            set
            {
                this.recipe_ident = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("recipeId"));
            }
        }

        public int obtetixntId
        {
            get { return this.obtetixnt_ident; }
            set
            {
                this.obtetixnt_ident = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("obtetixntId"));
            }
        }

        public string obtetixntName
        {
            get { return this.obtetixnt_Name; }
            set
            {
                this.obtetixnt_Name = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("obtetixntName"));
            }
        }

        public double obtetixntAmount
        {
            get { return this.obtetixnt_amount; }
            set
            {
                this.obtetixnt_amount = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("obtetixntAmount"));
            }
        }

        public int obtetixntMeasurementTypeId
        {
            get { return this.obtetixntMeasurementType_ident; }
            set
            {
                this.obtetixntMeasurementType_ident = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("obtetixntMeasurementTypeId"));
            }
        }

        public int sectionId
        {
            get { return this.section_ident; }
            set
            {
                this.section_ident = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("sectionId"));
            }
        }

        public int todoListId
        {
            get { return this.todoList_ident; }
            set
            {
                this.todoList_ident = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("todoListId"));
            }
        }

        /// <summary>
        /// These three flags raise no notification, so a change made after the row is bound is not
        /// announced to the view.
        /// </summary>
        public bool bigLabelVisible { get; set; }
        public bool gridVisible { get; set; }
        public bool dividerVisible { get; set; }
        public TextDecorations TextDecoration
        {
            get { return _TextDecoration; }
            set
            {
                this._TextDecoration = value;

                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("TextDecoration"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnDeleteItem(object s)
        {
            MessagingCenter.Send(this, "deleteItem", (TodoItem)s);
        }

        void onEditItem(object s)
        {
            MessagingCenter.Send(this, "editItem", (TodoItem)s);
        }

        void onTickItem(object s)
        {
            MessagingCenter.Send(this, "tickItem", (TodoItem)s);
        }

        /// <summary>
        /// The copy shares the original's Command objects, whose handlers stay bound to the
        /// original, and it also shares the PropertyChanged subscriber list.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone(); // shallow copy works
        }

        /// <summary>
        /// Rows with a positive recipeId compare by obtetixntName and all others by name. For
        /// example, a recipe row named "Eggs" and a personal row "Bread" compare as "Eggs" against
        /// "Bread", so the personal row comes first. string.Compare is culture-sensitive and puts
        /// null first. obj must not be null.
        /// </summary>
        public int CompareTo(TodoItem obj)
        {
            string thisName;
            if (this.recipeId > 0) thisName = this.obtetixntName;
            else thisName = name;

            string objName;
            if (obj.recipeId > 0) objName = obj.obtetixntName;
            else objName = obj.name;

            return string.Compare(thisName, objName);
        }
    }
}
