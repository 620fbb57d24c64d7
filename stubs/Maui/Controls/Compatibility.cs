// Stand-in for Microsoft.Maui.Controls.Compatibility: RelativeLayout with its constraints, and the old Grid.
using System.Collections.ObjectModel;

namespace Microsoft.Maui.Controls.Compatibility;

public sealed class Constraint
{
    Constraint(Func<RelativeLayout, double> measure)
    {
        Measure = measure;
    }

    internal Func<RelativeLayout, double> Measure { get; }

    public static Constraint Constant(double size)
    {
        return new Constraint(parent => size);
    }

    public static Constraint RelativeToParent(Func<RelativeLayout, double> measure)
    {
        return new Constraint(measure);
    }
}

// A list of views that also are the children of the layout that owns it.
class ViewList : Collection<View>
{
    readonly Layout owner;

    public ViewList(Layout owner)
    {
        this.owner = owner;
    }

    protected override void InsertItem(int index, View item)
    {
        base.InsertItem(index, item);
        owner.Children.Add(item);
    }

    protected override void SetItem(int index, View item)
    {
        owner.Children.Remove(this[index]);
        base.SetItem(index, item);
        owner.Children.Add(item);
    }

    protected override void RemoveItem(int index)
    {
        owner.Children.Remove(this[index]);
        base.RemoveItem(index);
    }

    protected override void ClearItems()
    {
        foreach (var item in this)
            owner.Children.Remove(item);
        base.ClearItems();
    }
}

public class RelativeLayout : Layout
{
    static readonly BindableProperty ConstraintsProperty = BindableProperty.Create<Constraint[]>("Constraints");

    public RelativeLayout()
    {
        Children = new RelativeList(this);
    }

    public new IRelativeList<View> Children { get; }

    public interface IRelativeList<T> : IList<T> where T : View
    {
        void Add(T view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null);
    }

    // The constraints are kept with the view; nothing is laid out.
    sealed class RelativeList : ViewList, IRelativeList<View>
    {
        public RelativeList(Layout owner) : base(owner)
        {
        }

        public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null)
        {
            view.SetValue(ConstraintsProperty, new[] { xConstraint, yConstraint, widthConstraint, heightConstraint });
            base.Add(view);
        }
    }
}

public class Grid : Microsoft.Maui.Controls.Grid
{
    public Grid()
    {
        Children = new GridList(this);
    }

    public new IGridList<View> Children { get; }

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);
    }

    sealed class GridList : ViewList, IGridList<View>
    {
        readonly Grid grid;

        public GridList(Grid grid) : base(grid)
        {
            this.grid = grid;
        }

        public void Add(View view, int left, int top)
        {
            grid.Add(view, left, top);
            Items.Add(view);
        }
    }
}
