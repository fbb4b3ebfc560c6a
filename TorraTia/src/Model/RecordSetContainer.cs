  /*
   * Builds a tree of containers, where each node holds either a RecordSetDescriptor or just a
   * name, plus a list of children. Searches and collectors walk the tree depth-first in pre-order,
   * so the first match found is the one returned. GetRecordSets and GetColumnAliasMap clear their
   * output only at a root node, so calling them from the root refreshes the result, while calling
   * them lower down appends to it.
   */
  using System;
using System.Collections.Generic;
using System.Data;

namespace TorraTia.Model
{
	public class RecordSetContainer
	{
		/// <summary>
		/// This is used only while Descriptor is null. Once a descriptor is set, Name reads and
		/// writes the descriptor's name, and this field is ignored.
		/// </summary>
		private string _name;
		
		public string Name
		{
			get
			{ 
				if (Descriptor != null)
					return Descriptor.Name;
				return _name;
			}
			set
			{
				if (Descriptor != null)
					Descriptor.Name = value;
				else
					_name = value;
			}
		}

		public RecordSetContainer Parent { get; set; }
		public RecordSetDescriptor Descriptor { get; set; }
		public List<JoinDescriptor> Joins { get; protected set; }
		public List<RecordSetContainer> Children { get; protected set; }
		public bool HasChildren { get { return Children.Count > 0; } }
		public bool HasMultipleChildren
		{
			get
			{
				// Follows a chain of single children until it reaches a branch or a leaf. For
				// example, A→B→{C,D} gives true for A, while the chain A→B→C gives false.
				if (Children.Count == 0)
					return false;
				if (Children.Count == 1)
					return Children[0].HasMultipleChildren;
				return true;
			}
		}
		public bool IsPrimary { get; set; }
		public bool WasEvaluated { get; set; }
		public bool IsRoot { get; protected set; }
		public string DatabaseConnectionsPath { get; set; }

		/// <summary>
		/// Parent is set here, but the parent's Children list is not updated; only AddChild links
		/// both directions.
		/// </summary>
		public RecordSetContainer(string databaseConnectionsPath, bool isRoot, RecordSetContainer parent = null)
		{
			DatabaseConnectionsPath = databaseConnectionsPath;
			IsRoot = isRoot;
			Parent = parent;
			Joins = new List<JoinDescriptor>();
			Children = new List<RecordSetContainer>();
		}

		/// <summary>
		/// The parent must not be null, because its DatabaseConnectionsPath is read before the body
		/// runs.
		/// </summary>
		public RecordSetContainer(string nomen, RecordSetContainer parent) : this(parent.DatabaseConnectionsPath, false, parent)
		{
			Name = nomen;
		}

		public RecordSetContainer(RecordSetDescriptor descriptor, RecordSetContainer parent) : this(parent.DatabaseConnectionsPath, false, parent)
		{
			Descriptor = descriptor;
		}

		public static void ClearEvaluated(RecordSetContainer item)
		{
			item.WasEvaluated = false;
			item.Children.ForEach(child => { ClearEvaluated(child); });
		}

		/// <summary>
		/// The Condition is tested on each node before its children, and the first node that passes
		/// is returned.
		/// </summary>
		public static RecordSetContainer WalkUntil(RecordSetContainer parent, Func<RecordSetContainer, bool> Condition)
		{
			if (parent == null)
				return null;
			if (Condition(parent))
				return parent;
			foreach (var child in parent.Children)
			{
				var find = WalkUntil(child, Condition);
				if (find != null)
					return find;
			}
			return null;
		}

		/// <summary>
		/// Only containers that have children are pushed, in pre-order, so the top of the stack is
		/// the last such container visited.
		/// </summary>
		private static void BuildDepthStack(RecordSetContainer container, Stack<RecordSetContainer> depthStack)
		{
			if (container.HasChildren)
				depthStack.Push(container);
			foreach (var child in container.Children)
				BuildDepthStack(child, depthStack);
		}

		public override string ToString()
		{
			if (string.IsNullOrWhiteSpace(Name))
				return base.ToString();
			return Name;
		}

		/// <summary>
		/// The hash follows Name, so renaming a container changes its hash code.
		/// </summary>
		public override int GetHashCode()
		{
			if (!string.IsNullOrWhiteSpace(Name))
				return Name.GetHashCode();
			return base.GetHashCode();
		}

		public RecordSetDescriptor FindRecordSet(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
				return null;
			// A container with a descriptor is treated as a leaf here, and its children are never
			// searched. FirstRecordSet follows the same rule.
			if (Descriptor != null)
			{
				if (Descriptor.Name == name)
					return Descriptor;
				return null;
			}

			RecordSetDescriptor find = null;
			foreach (var child in Children)
			{
				find = child.FindRecordSet(name);
				if (find != null)
					break;
			}
			return find;
		}

		public RecordSetDescriptor FirstRecordSet()
		{
			if (Descriptor != null)
				return Descriptor;
			RecordSetDescriptor find = null;
			foreach (var child in Children)
			{
				find = child.FirstRecordSet();
				if (find != null)
					break;
			}
			return find;
		}

		public RecordSetContainer FindContainer(RecordSetDescriptor descriptor)
		{
			// Comparison is by reference. Passing null matches the first container that has no
			// descriptor, which is this container whenever its own Descriptor is null.
			if ((object)Descriptor == descriptor)
				return this;
			RecordSetContainer find = null;
			foreach (var child in Children)
			{
				find = child.FindContainer(descriptor);
				if (find != null)
					break;
			}
			return find;
		}

		public void GetRecordSets(List<RecordSetDescriptor> recordSets)
		{
			if (recordSets == null)
				return;
			if (IsRoot)
				recordSets.Clear();
			if (Descriptor != null)
				recordSets.Add(Descriptor);
			foreach (var child in Children)
				child.GetRecordSets(recordSets);
		}

		public void AddChild(RecordSetContainer child)
		{
			if (child == null)
				return;
			// Contains uses default equality, which is reference equality here, so two distinct
			// containers with the same name can both be added.
			if (Children.Contains(child))
				return;
			// The child is re-parented, but it is not removed from any earlier parent's Children.
			child.Parent = this;
			Children.Add(child);
		}

		public void SetAliasNames(DataTable queryResult)
		{
			if (queryResult == null)
				return;
			// Every descriptor in the subtree receives the same query result. No clearing happens
			// here.
			if (Descriptor != null)
				Descriptor.SetAliasNames(queryResult, true);
			foreach (var child in Children)
				child.SetAliasNames(queryResult);		
		}

		public void GetColumnAliasMap(Dictionary<string, string> aliasMap, bool useAliasAsKey)
		{
			if (aliasMap == null)
				return;
			if (IsRoot)
				aliasMap.Clear();
			if (Descriptor != null)
				Descriptor.GetColumnAliasMap(aliasMap, useAliasAsKey, true);
			foreach (var child in Children)
				child.GetColumnAliasMap(aliasMap, useAliasAsKey);
		}
	}
} 
