// Part of the plain stand-in of the Android host: Android.Widget adapters and adapter views (lists, grid, spinner).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }
        object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }

    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : IListAdapter, ISpinnerAdapter
    {
        /// <summary>The adapter views showing this adapter listen here.</summary>
        internal event Action DataSetChanged;

        public abstract int Count { get; }
        public abstract object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke();
    }

    /// <summary>Items shown by a layout whose TextView (the root, or android:id/text1) gets item.ToString().</summary>
    public class ArrayAdapter : BaseAdapter
    {
        private readonly List<object> m_objects;
        private readonly int m_resource;

        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<object>()) { }

        internal ArrayAdapter(Context context, int resource, List<object> objects)
        {
            Context = context;
            m_resource = resource;
            m_objects = objects;
        }

        public Context Context { get; }
        internal virtual int ItemCount => m_objects.Count;
        internal virtual object ItemAt(int position) => m_objects[position];
        internal virtual void AddItem(object item) => m_objects.Add(item);

        public override int Count => ItemCount;
        public override object GetItem(int position) => ItemAt(position);
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? LayoutInflater.From(Context).Inflate(m_resource, parent, false);
            // Falls back to the child with Android's text1 id. Android, given only a layout id,
            // requires the root itself to be a TextView and throws IllegalStateException
            // otherwise.
            TextView text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
            // A null item shows as empty text here. Android calls ToString on the item and fails
            // on null.
            text.Text = ItemAt(position)?.ToString() ?? "";
            return view;
        }

        /// <summary>
        /// Ignored here. Android inflates this layout for a spinner's drop-down rows.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        private readonly IList<T> m_list;

        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<T>()) { }
        /// <summary>
        /// The array is copied into a growable list, so Add works. Android wraps the array in a
        /// fixed-size list, and Add throws UnsupportedOperationException.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, new List<T>(objects)) { }

        /// <summary>Shows the list itself (not a copy), as on Android.</summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, null)
        {
            m_list = objects;
        }

        internal override int ItemCount => m_list.Count;
        internal override object ItemAt(int position) => m_list[position];
        internal override void AddItem(object item) => m_list.Add((T)item);

        public new T GetItem(int position) => m_list[position];

        public void Add(T @object)
        {
            m_list.Add(@object);
            NotifyDataSetChanged();
        }
    }

    /// <summary>Rows from dictionaries: the value of each "from" key goes to the TextView of its "to" id.</summary>
    public class SimpleAdapter : BaseAdapter
    {
        private readonly Context m_context;
        private readonly IList<IDictionary<string, object>> m_data;
        private readonly int m_resource;
        private readonly string[] m_from;
        private readonly int[] m_to;

        public SimpleAdapter(Context context, IList<IDictionary<string, object>> data, int resource, string[] from, int[] to)
        {
            m_context = context; m_data = data; m_resource = resource; m_from = from; m_to = to;
        }

        public override int Count => m_data.Count;
        public override object GetItem(int position) => m_data[position];
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? LayoutInflater.From(m_context).Inflate(m_resource, parent, false);
            for (int i = 0; i < m_to.Length && i < m_from.Length; i++)
            {
                // Views that are not TextViews are skipped silently. Android's SimpleAdapter also
                // binds checkable and image views and throws IllegalStateException for other
                // kinds.
                if (view.FindViewById(m_to[i]) is TextView text)
                    text.Text = m_data[position].TryGetValue(m_from[i], out object value) ? value?.ToString() ?? "" : "";
            }
            return view;
        }
    }

    /// <summary>A view showing an adapter's items.</summary>
    public abstract class AdapterView : ViewGroup
    {
        internal IAdapter m_adapter;

        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public int Count => m_adapter?.Count ?? 0;
        /// <summary>
        /// Always 0, since every row is a child and nothing scrolls. Android gives the first
        /// position shown on screen.
        /// </summary>
        public int FirstVisiblePosition => 0;
        public object GetItemAtPosition(int position) => m_adapter == null || position < 0 ? null : m_adapter.GetItem(position);

        internal void SetAdapterInternal(IAdapter adapter)
        {
            if (m_adapter is BaseAdapter old) old.DataSetChanged -= OnDataSetChanged;
            m_adapter = adapter;
            if (adapter is BaseAdapter added) added.DataSetChanged += OnDataSetChanged;
            OnDataSetChanged();
        }

        internal virtual void OnDataSetChanged() { }

        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        internal bool PerformItemLongClick(View view, int position, long id)
        {
            if (ItemLongClick == null) return false;
            var args = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Passes a null view and uses the position as the id. Android passes the selected row view
        /// and the adapter's item id.
        /// </summary>
        internal void RaiseItemSelected(int position) =>
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public virtual T Adapter { get => (T)m_adapter; set => SetAdapterInternal(value); }
    }

    /// <summary>
    /// Makes one child row per adapter position (adapter.GetView, the old row offered for reuse)
    /// whenever the adapter is set or notifies a change; all rows count as visible.
    /// </summary>
    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        public AbsListView(Context context) : base(context) { }
        public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public void InvalidateViews() => OnDataSetChanged();

        internal override void OnDataSetChanged()
        {
            List<View> old = Children.ToList();
            base.RemoveAllViews();
            int count = m_adapter?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                View reuse = i < old.Count ? old[i] : null;
                View row = m_adapter.GetView(i, reuse, this);
                if (row.m_parent != null) ((ViewGroup)row.m_parent).RemoveView(row);
                AddView(row);
            }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public GridView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int NumColumns { get; private set; } = 1;
        public void SetNumColumns(int numColumns) { NumColumns = numColumns; }
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        public AbsSpinner(Context context) : base(context) { }
        public AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AbsSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int SelectedItemPosition { get; private set; } = -1;
        public object SelectedItem => SelectedItemPosition < 0 ? null : GetItemAtPosition(SelectedItemPosition);

        /// <summary>Selects a position; a change raises ItemSelected.</summary>
        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            RaiseItemSelected(position);
        }

        internal override void OnDataSetChanged()
        {
            int count = Count;
            if (count == 0) SelectedItemPosition = -1;
            else if (SelectedItemPosition < 0) SelectedItemPosition = 0;
            else if (SelectedItemPosition >= count) SelectedItemPosition = count - 1;
        }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }
}
