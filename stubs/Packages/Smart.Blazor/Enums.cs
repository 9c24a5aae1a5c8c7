// Stands in for the Smart.Blazor tree enums, with the values the project passes.
namespace Smart.Blazor
{
    /// <summary>How many tree items can be selected: at most one.</summary>
    public enum TreeSelectionMode
    {
        ZeroAndOne
    }

    /// <summary>Which tree items can be selected: only leaf items.</summary>
    public enum TreeSelectionTarget
    {
        Leaf
    }

    /// <summary>How a tree group expands and collapses: by a click on its header.</summary>
    public enum TreeToggleMode
    {
        Click
    }
}
