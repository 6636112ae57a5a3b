/*
 * Wraps a Xamarin ListView that shows a list of strings, holding each string in a MyModel row so
 * colours, text and focus can be bound to its cell. The base class keeps the row models, the
 * single and multi selection and the events; each subclass only builds _list with its own cell
 * template and wires taps to the single-select or the multi-select handler. Cells call back into
 * the base through List_ItemDeleted, and selection changes are reported to outside code as plain
 * strings.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ValbeVel
{

    public class NiceListViewBase : ContentView
    {
        /// <summary>
        /// The getter returns a new list of texts each time; the setter discards every existing
        /// model and rebinds the list, so selection colouring held by the old models is dropped.
        /// </summary>
        public List<string> ItemsSource
        {
            get
            {
                var values = new List<string>();
                foreach (var val in _values)
                {
                    values.Add(val.Text);
                }
                return values;
            }
            set
            {
                _values = new List<MyModel>();
                foreach (var val in value)
                {
                    _values.Add(new MyModel(val));
                }
                this._list.ItemsSource = _values;
            }
        }
        /// <summary>
        /// Forwards straight to _list, so it can only be used after a constructor has created the
        /// list.
        /// </summary>
        public int RowHeight {
            get {
                return _list.RowHeight;
            }

            set {
                _list.RowHeight = value;
            }
        }

        /// <summary>
        /// Clears both the multi-selection colours and the single selected row, leaving nothing
        /// highlighted.
        /// </summary>
        public void Deselect()
        {
            foreach (var model in _multiSelected)
            {
                model.SetColors(false);
            }
            _multiSelected.Clear();
            if (this._list.SelectedItem != null)
            {
                this._list.SelectedItem = null;
            }
            if (_selected != null)
            {
                _selected.SetColors(false);
                _selected = null;
            }
           
        }

        /// <summary>
        /// Row models in display order, rebuilt whenever ItemsSource is assigned.
        /// </summary>
        List<MyModel> _values = new List<MyModel>();
        MyModel _selected;

        #region Custom Events

        public delegate void ItemSelectedEvent(string SelectedItem);
        public delegate void MultiSelectionUpdated(List<string> SelectedItems);
        public delegate void ItemDeletedEvent(string DeletedItem);
        public delegate void ListUpdatedEvent();

        public event ItemSelectedEvent ItemSelected;
        public event MultiSelectionUpdated SelectedItemsUpdated;
        public event ItemSelectedEvent ItemDeleted;
        public event ListUpdatedEvent ListUpdated;


        #endregion

        #region Custom Event Functions

        /// <summary>
        /// Simulates a tap on every row whose text equals Item, so duplicate texts each toggle.
        /// </summary>
        public void ToggleItemSelected(string Item)
        {
            foreach (var model in _list.ItemsSource)
            {
                if (((MyModel)model).Text == Item)
                {
                    // Multi-select behaviour is chosen by the runtime type name, which matches
                    // NiceListViewMultiSelectNoDelete.
                    if (this.GetType().Name.ToUpper().Contains("MULTI"))
                    {
                        List_ItemSelectedMulti(this, new ItemTappedEventArgs(null, model));
                    }
                    else
                    {

                        List_ItemTapped(this, new ItemTappedEventArgs(null, model));
                    }
                }
            }
        }

        /// <summary>
        /// Single selection removes all multi-select colouring first, then highlights the tapped
        /// row and reports its text.
        /// </summary>
        protected void List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            _selected = (MyModel)e.Item;

            foreach (var model in _list.ItemsSource)
            {
                ((MyModel)model).SetColorsMultiSelect(false);
            }

            _selected.SetColors(true);

            if (this.ItemSelected != null)
            {
                this.ItemSelected(_selected.Text);
            }
        }
        /// <summary>
        /// Selected rows in the order they were first chosen.
        /// </summary>
        List<MyModel> _multiSelected = new List<MyModel>();
        /// <summary>
        /// A tap toggles membership, every row is recoloured from the set, and the full list of
        /// selected texts is sent out; tapping A, B, then A again reports ["B"].
        /// </summary>
        protected void List_ItemSelectedMulti(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            MyModel model = (MyModel)e.Item;

            if (_multiSelected.Contains(model))
            {
                _multiSelected.Remove(model);
            }
            else
            {
                _multiSelected.Add(model);

            }

            foreach (var cell in _list.ItemsSource)
                ((MyModel)cell).SetColorsMultiSelect(_multiSelected.Contains((MyModel)cell));

            List<string> SelectedItemsString = new List<string>();
            foreach (var cells in _multiSelected)
            {
                SelectedItemsString.Add(cells.Text);
            }

            if (this.SelectedItemsUpdated != null)
            {
                this.SelectedItemsUpdated(SelectedItemsString);
            }

        }
        /// <summary>
        /// Cells call this from their delete menu; any change to the list itself is made by the
        /// cell or by subscribers.
        /// </summary>
        public void List_ItemDeleted(string ItemName)
        {
            if (this.ItemDeleted != null)
            {
                this.ItemDeleted(ItemName);
            }
        }
        /// <summary>
        /// Subscribers run first and may change the items, after which rows with empty text get
        /// Focussed set, which MyEditCell binds to its entry so a new blank row can take input.
        /// </summary>
        public void List_Updated()
        {
            if (this.ListUpdated != null)
                this.ListUpdated();

            foreach (var item in _list.ItemsSource)
            {
                ((MyModel)item).Focussed = (((MyModel)item).Text == "");
            }

        }


        #endregion

        /// <summary>
        /// Built by each subclass constructor; the base only reads from it.
        /// </summary>
        public ListView _list { get; set; }
    }

    /// <summary>
    /// Single-select list whose cells offer delete.
    /// </summary>
    public class NiceListView : NiceListViewBase
    {
        public NiceListView()
        {

            // MyCell takes a NiceListView owner, which is why the no-delete and multi-select
            // variants derive from this class.
            this._list = new ListView { ItemTemplate = new DataTemplate(() => { return new MyCell(this, true); }) };
            this._list.BackgroundColor = Color.Transparent;
            this._list.SeparatorColor = Color.FromRgba(200, 200, 200, 50);
            this._list.ItemTapped += List_ItemTapped;
            this._list.RowHeight = this.RowHeight;
            this.Content = _list;
        }
    }
    public class NiceListViewEditor : NiceListViewBase
    {
        public NiceListViewEditor()
        {

            // Edit cells remove their own row on delete before the event is raised.
            this._list = new ListView { ItemTemplate = new DataTemplate(() => { return new MyEditCell(this); }) };
            this._list.BackgroundColor = Color.Transparent;
            this._list.SeparatorColor = Color.FromRgba(200, 200, 200, 50);
            this._list.ItemTapped += List_ItemTapped;
            this._list.RowHeight = this.RowHeight;
            this.Content = _list;
        }
    }



    /// <summary>
    /// The base constructor has already built a list; this one replaces _list and Content with
    /// cells that have no delete action.
    /// </summary>
    public class NiceListViewNoDelete : NiceListView
    {
        public NiceListViewNoDelete()
        {
            this._list = new ListView { ItemTemplate = new DataTemplate(() => { return new MyCell(this,false); }) };
            this._list.BackgroundColor = Color.Transparent;
            this._list.SeparatorColor = Color.FromRgba(200, 200, 200, 50);
            this._list.ItemTapped += List_ItemTapped;
            this._list.RowHeight = this.RowHeight;
            this.Content = _list;
        }
    }

    public class NiceListViewMultiSelectNoDelete : NiceListView
    {
        public NiceListViewMultiSelectNoDelete()
        {
            this._list = new ListView { ItemTemplate = new DataTemplate(() => { return new MyCellTransparent(this, false); }) };
            this._list.BackgroundColor = Color.Transparent;
            this._list.SeparatorColor = Color.FromRgba(200, 200, 200, 50);
            // Taps go to the multi-select handler instead of single selection.
            this._list.ItemTapped += List_ItemSelectedMulti;
            
            this._list.RowHeight = this.RowHeight;
            this.Content = _list;
        }
    }
}
