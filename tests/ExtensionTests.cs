/*
 * Checks the extension methods from Assets.Src.Extensions on small inputs: picking the element
 * with the lowest key, searching for an index, adding to lists held in a dictionary and copying a
 * stack. It also checks the exceptions thrown for empty or null input.
 */
using System;
using System.Collections.Generic;
using Assets.Src.Extensions;
using Xunit;

public class ExtensionTests
{
    [Fact]
    public void MinByFindIndexAddOrCreateAndCloneDoAsTheirCommentsSay()
    {
        Assert.Equal("bb", new[] { "ccc", "bb", "dd" }.MinBy(s => s.Length));
        // The reversed comparer ranks the longest key lowest, so the longer string wins.
        Assert.Equal("ccc", new[] { "bb", "ccc" }.MinBy(s => s.Length, Comparer<int>.Create((a, b) => b - a)));
        Assert.Equal(2, new[] { 5, 6, 7 }.FindIndex(x => x == 7));
        Assert.Equal(-1, new[] { 5, 6, 7 }.FindIndex(x => x == 8));

        IDictionary<string, IList<int>> lists = new Dictionary<string, IList<int>> { ["empty"] = null };
        lists.AddOrCreate("a", 1);
        lists.AddOrCreate("a", 2);
        // A key that maps to null gets a new list holding 3.
        lists.AddOrCreate("empty", 3);
        Assert.Equal(new[] { 1, 2 }, lists["a"]);
        Assert.Equal(new[] { 3 }, lists["empty"]);

        var stack = new Stack<int>(new[] { 1, 2, 3 });
        // Popping the clone must leave the original's three items in place, 3 still on top, so the
        // clone is a separate stack in the same order.
        var clone = stack.Clone();
        Assert.Equal(3, clone.Pop());
        Assert.Equal(new[] { 3, 2, 1 }, stack.ToArray());
        Assert.Equal(new[] { 2, 1 }, clone.ToArray());
    }

    [Fact]
    public void MinByAndFindIndexRefuseMissingInput()
    {
        Assert.Throws<InvalidOperationException>(() => new string[0].MinBy(s => s.Length));
        Assert.Throws<ArgumentNullException>(() => ((string[])null).MinBy(s => s.Length));
        Assert.Throws<ArgumentNullException>(() => new[] { "a" }.MinBy<string, int>(null));
        Assert.Throws<ArgumentNullException>(() => ((int[])null).FindIndex(x => true));
        Assert.Throws<ArgumentNullException>(() => new[] { 1 }.FindIndex(null));
    }
}
