// Solvario on its own: the FireList change events that bound views follow, and ListCore's search bounds.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Solvario;
using Xunit;

public class SolvarioTests
{
	public class Item : Notifying
	{
		string name;
		public string Name { get { return name; } set { Set(nameof(Name), ref name, value); } }
	}

	[Fact]
	public void HookingListRaisesChangesOfListAndItems()
	{
		var list = new FireList<Item>.Hooking();
		var seen = new List<string>();
		list.ListChanged += (s, e) => seen.Add(e.ListChangedType + ":" + e.NewIndex + (e.ListChangedType == ListChangedType.ItemMoved ? "<" + e.OldIndex : ""));
		Item a = new Item(), b = new Item();
		list.Add(a); list.Add(b);
		a.Name = "x";
		list.Move(0, 1);
		list.Remove(a);
		a.Name = "y"; // no longer hooked
		list.Update = true; list.Add(a); list.Clear(); list.Update = false;
		Assert.Equal(new[] { "ItemAdded:0", "ItemAdded:1", "ItemChanged:0", "ItemMoved:1<0", "ItemDeleted:1", "Reset:-1" }, seen);
	}

	class Ints : ListCore<int>
	{
		public Ints(params int[] a) : base(a, false) { }
		public int Last(int v) => LastIndexOfCore(v);
		public int Last(int v, int start, int count) => LastIndexOfCore(v, start, count);
		public int Search(int v, int index, int count) => SearchCore(v, index, count);
	}

	[Fact]
	public void ListCoreSearchesStayInsideTheList()
	{
		var list = new Ints(1, 2, 3, 4, 5);
		Assert.Equal(-1, new Ints().Last(1));
		Assert.Equal(3, list.Search(4, 2, 3));
		Assert.Equal(1, list.Last(2, 3, 4));
		Assert.Throws<ArgumentOutOfRangeException>(() => list.Last(2, 5, 1));
	}
}
