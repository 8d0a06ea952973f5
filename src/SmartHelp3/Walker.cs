/*
 * Turns an EnvDTE code model into Windows Forms tree nodes, one per code element, recursing into
 * namespaces, classes, structs, interfaces and enums. Each node takes the element's name as its
 * text. Its image index is a NodeIcons base plus an access modifier and the static flag. Its Tag
 * is a NodeData holding the element's start and end lines. While building, the walker keeps in
 * initial_node the first node whose lines hold current_line, which FileLayout then selects.
 * initial_node is never reset, so FileLayout creates a new Walker for each walk.
 */
using System;
using eldanix;

namespace SmartHelp3
{
	/// <summary>
	/// Empty serializable base from which save-file chunks such as FileLayout's derive, with COM
	/// visibility turned off.
	/// </summary>
	[Serializable, System.Runtime.InteropServices.ComVisible(false)] public class Chunk {}

	sealed class Walker
	{
		/// <summary>
		/// Base image indexes are spaced four apart, so adding a NodeIconsModifiers access value of
		/// 0 to 3 picks the variant, and STATIC (4) steps to the next base: FUNCTION 32 with
		/// PRIVATE 2 and STATIC gives 38, which is FUNCTION_STATIC plus PRIVATE.
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(false)]
		public enum NodeIcons
		{
			EVENT						= 0,
			NAMESPACE					= 1,
			ERROR						= 2,
			MACRO						= 3,
			CLASS						= 4,
			INTERFACE					= 8,
			STRUCT						= 12,
			ENUM						= 16,
			DELEGATE					= 20,
			FUNCTION_CONSTRUCTOR		= 24,
			FUNCTION_CONSTRUCTOR_STATIC	= 28,
			FUNCTION					= 32,
			FUNCTION_STATIC				= 36,
			PROPERTY					= 40,
			PROPERTY_STATIC				= 44,
			PROPERTY_GET				= 48,
			PROPERTY_GET_STATIC			= 52,
			PROPERTY_SET				= 56,
			PROPERTY_SET_STATIC			= 60,
			VARIABLE					= 64,
			VARIABLE_STATIC				= 68,
			ENUM_CONST					= 72,
			/// <summary>
			/// From TYPEDEF on the values are one apart, and EVENT, NAMESPACE, ERROR and MACRO sit
			/// below 4; the walk gives all of these public, non-static access, so they use their
			/// base index as it is.
			/// </summary>
			TYPEDEF						= 76,
			INCLUDE						= 77,
			UNION						= 78,
			PROJECT_ITEM				= 79
		}

		[System.Runtime.InteropServices.ComVisible(false), Flags]
		public enum NodeIconsModifiers
		{
			PUBLIC						= 0,
			PROTECTED					= 1,
			PRIVATE						= 2,
			INTERNAL					= 3,
			STATIC						= 4
		}

		[System.Runtime.InteropServices.ComVisible(false)]
		public sealed class NodeData
		{
			/// <summary>
			/// Start and end lines of the element; both stay 1 until a code element's position is
			/// read successfully.
			/// </summary>
			public int start, end;
			
			public NodeData() { start = end = 1; }
		};

		int current_line;
		bool show_unknown;
		/// <summary>
		/// NodeData objects still waiting for a position; a node whose element position cannot be
		/// read stays here and takes the lines of the next element that succeeds.
		/// </summary>
		System.Collections.ArrayList pending_positions = new System.Collections.ArrayList();


		/// <summary>
		/// The first node whose line range holds current_line. Children are built before their
		/// parent, so the innermost member containing the line is chosen over the class around it.
		/// </summary>
		public System.Windows.Forms.TreeNode initial_node	= null;


		public Walker(int current_line, bool show_unknown)
		{
			this.current_line = current_line;
			this.show_unknown = show_unknown;
		}

		public Walker(bool show_unknown)
		{
			this.current_line = 0;
			this.show_unknown = show_unknown;
		}

		public System.Windows.Forms.TreeNode[] Walk(EnvDTE.CodeElements ce)
		{
			return Walk(ce, 0);
		}

		private System.Windows.Forms.TreeNode[] Walk(EnvDTE.CodeElements ce, int level)
		{
			System.Collections.ArrayList nodes = new System.Collections.ArrayList();

			// A missing member collection yields no nodes rather than an error.
			if (ce == null) return new System.Windows.Forms.TreeNode[]{};

			for (int i=1; i<=ce.Count; i++)
			{
				EnvDTE.CodeElement element = ce.Item(i);
				switch (element.Kind)
				{
					case EnvDTE.vsCMElement.vsCMElementNamespace:
						EnvDTE.CodeNamespace ns = (EnvDTE.CodeNamespace)element;
						nodes.Add(MakeTreeNode(element, NodeIcons.NAMESPACE, Walk(ns.Members, level+1)));
						break;

					case EnvDTE.vsCMElement.vsCMElementStruct:
						EnvDTE.CodeStruct cst = (EnvDTE.CodeStruct)element;
						nodes.Add(MakeTreeNode(element, NodeIcons.STRUCT, Walk(cst.Members, level+1), cst.Access));
						break;

					case EnvDTE.vsCMElement.vsCMElementInterface:
						EnvDTE.CodeInterface ci = (EnvDTE.CodeInterface)element;
						nodes.Add(MakeTreeNode(element, NodeIcons.INTERFACE, Walk(ci.Members, level+1), ci.Access));
						break;

					case EnvDTE.vsCMElement.vsCMElementClass:
						EnvDTE.CodeClass cls = (EnvDTE.CodeClass)element;
						nodes.Add(MakeTreeNode(element, NodeIcons.CLASS, Walk(cls.Members, level+1), cls.Access));
						break;

					case EnvDTE.vsCMElement.vsCMElementEnum:
						EnvDTE.CodeEnum cen = (EnvDTE.CodeEnum)element;
						// A member at 68 to 71 (a static variable with any access) moves up 4 to
						// the ENUM_CONST slot with the same access; for example, public 68 becomes
						// 72.
						System.Windows.Forms.TreeNode[] children = Walk(cen.Members, level+1);
						foreach (System.Windows.Forms.TreeNode child in children) if (Utils.Between(68, child.ImageIndex, 71)) { child.ImageIndex += 4; child.SelectedImageIndex = child.ImageIndex; }
						nodes.Add(MakeTreeNode(element, NodeIcons.ENUM, children, cen.Access));
						break;

					case EnvDTE.vsCMElement.vsCMElementVariable:
						{
						EnvDTE.CodeVariable cv = (EnvDTE.CodeVariable)element;
						nodes.Add(MakeTreeNode(element, NodeIcons.VARIABLE, cv.IsShared, cv.Access));
						break;
						}

					case EnvDTE.vsCMElement.vsCMElementDelegate:
						EnvDTE.CodeDelegate del = (EnvDTE.CodeDelegate)element;
						nodes.Add(MakeTreeNode(element, NodeIcons.DELEGATE, del.Access));
						break;
						

					case EnvDTE.vsCMElement.vsCMElementProperty:
						EnvDTE.CodeProperty p = (EnvDTE.CodeProperty)element;
						NodeIcons property_icon = NodeIcons.PROPERTY;
						// Reading Getter throws when there is no getter, which gives PROPERTY_SET
						// without trying Setter; if only Setter throws the icon is PROPERTY_GET,
						// and with both the icon stays PROPERTY.
						try { object getter = p.Getter; try { object setter = p.Setter; } catch(Exception) { property_icon = NodeIcons.PROPERTY_GET; } } catch(Exception) { property_icon = NodeIcons.PROPERTY_SET; }
						nodes.Add(MakeTreeNode(element, property_icon, p.Access));
						break;

					case EnvDTE.vsCMElement.vsCMElementFunction:
						EnvDTE.CodeFunction mb = (EnvDTE.CodeFunction)element;
						// Only constructors are told apart from other functions; a static one
						// steps up by 4 through the modifier, so a static constructor reaches
						// FUNCTION_CONSTRUCTOR_STATIC.
						nodes.Add(MakeTreeNode(element, mb.FunctionKind == EnvDTE.vsCMFunction.vsCMFunctionConstructor ? NodeIcons.FUNCTION_CONSTRUCTOR : NodeIcons.FUNCTION, mb.IsShared, mb.Access));
						break;

					case EnvDTE.vsCMElement.vsCMElementMacro:
						nodes.Add(MakeTreeNode(element, NodeIcons.MACRO));
						break;

					case EnvDTE.vsCMElement.vsCMElementTypeDef:
						nodes.Add(MakeTreeNode(element, NodeIcons.TYPEDEF));
						break;

					case EnvDTE.vsCMElement.vsCMElementIncludeStmt:
						nodes.Add(MakeTreeNode(element, NodeIcons.INCLUDE));
						break;

					case EnvDTE.vsCMElement.vsCMElementUsingStmt:
						nodes.Add(MakeTreeNode(element, NodeIcons.INCLUDE));
						break;

					case EnvDTE.vsCMElement.vsCMElementUnion:
						nodes.Add(MakeTreeNode(element, NodeIcons.UNION));
						break;

					case EnvDTE.vsCMElement.vsCMElementEvent:
						nodes.Add(MakeTreeNode(element, NodeIcons.EVENT));
						break;

					// Unsupported things
					case EnvDTE.vsCMElement.vsCMElementParameter:
					case EnvDTE.vsCMElement.vsCMElementAttribute:
					// Parameters, attributes and any other kind appear only when show_unknown is
					// set, as ERROR nodes with no modifier.
					default:
						if (show_unknown) nodes.Add(MakeTreeNode(element, NodeIcons.ERROR));
						break;
				}
			}

			return (System.Windows.Forms.TreeNode[])nodes.ToArray(typeof(System.Windows.Forms.TreeNode));
		}


		private System.Windows.Forms.TreeNode MakeTreeNode(EnvDTE.CodeElement ce, NodeIcons icon)
		{
			return MakeTreeNode(ce, icon, null, false, EnvDTE.vsCMAccess.vsCMAccessPublic);
		}
		private System.Windows.Forms.TreeNode MakeTreeNode(EnvDTE.CodeElement ce, NodeIcons icon, EnvDTE.vsCMAccess access)
		{
			return MakeTreeNode(ce, icon, null, false, access);
		}
		private System.Windows.Forms.TreeNode MakeTreeNode(EnvDTE.CodeElement ce, NodeIcons icon, bool _static)
		{
			return MakeTreeNode(ce, icon, null, _static, EnvDTE.vsCMAccess.vsCMAccessPublic);
		}
		private System.Windows.Forms.TreeNode MakeTreeNode(EnvDTE.CodeElement ce, NodeIcons icon, bool _static, EnvDTE.vsCMAccess access)
		{
			return MakeTreeNode(ce, icon, null, _static, access);
		}
		private System.Windows.Forms.TreeNode MakeTreeNode(EnvDTE.CodeElement ce, NodeIcons icon, System.Windows.Forms.TreeNode[] children)
		{
			return MakeTreeNode(ce, icon, children, false, EnvDTE.vsCMAccess.vsCMAccessPublic);
		}
		private System.Windows.Forms.TreeNode MakeTreeNode(EnvDTE.CodeElement ce, NodeIcons icon, System.Windows.Forms.TreeNode[] children, EnvDTE.vsCMAccess access)
		{
			return MakeTreeNode(ce, icon, children, false, access);
		}
		private System.Windows.Forms.TreeNode MakeTreeNode(EnvDTE.CodeElement ce, NodeIcons icon, System.Windows.Forms.TreeNode[] children, bool _static, EnvDTE.vsCMAccess access)
		{
			NodeIconsModifiers access_modifier = NodeIconsModifiers.PUBLIC;
			// Access values not listed here leave PUBLIC. Default access counts as public in a
			// struct and private elsewhere; protected internal shows as PROTECTED, and
			// AssemblyOrFamily shows as INTERNAL.
			switch (access)
			{
				case EnvDTE.vsCMAccess.vsCMAccessPublic:									access_modifier = NodeIconsModifiers.PUBLIC;	break;
				case EnvDTE.vsCMAccess.vsCMAccessPrivate:									access_modifier = NodeIconsModifiers.PRIVATE;	break;
				case EnvDTE.vsCMAccess.vsCMAccessProject:					access_modifier = NodeIconsModifiers.INTERNAL;	break;
				case EnvDTE.vsCMAccess.vsCMAccessProtected:									access_modifier = NodeIconsModifiers.PROTECTED;	break;
				case EnvDTE.vsCMAccess.vsCMAccessProtected | EnvDTE.vsCMAccess.vsCMAccessProject:	access_modifier = NodeIconsModifiers.PROTECTED;	break;
				case EnvDTE.vsCMAccess.vsCMAccessDefault:	access_modifier = ce.Kind == EnvDTE.vsCMElement.vsCMElementStruct ? NodeIconsModifiers.PUBLIC : NodeIconsModifiers.PRIVATE;	break;
				case EnvDTE.vsCMAccess.vsCMAccessAssemblyOrFamily:					access_modifier = NodeIconsModifiers.INTERNAL;	break;
			}

			// Access values are at most 3, so OR-ing in STATIC (4) adds exactly 4.
			if (_static) access_modifier |= NodeIconsModifiers.STATIC;


			int final_icon = (int)icon + (int)access_modifier;

			System.Windows.Forms.TreeNode node = children == null ? new System.Windows.Forms.TreeNode(ce.Name, final_icon, final_icon) : new System.Windows.Forms.TreeNode(ce.Name, final_icon, final_icon, children);

			// Enums start collapsed and everything else starts expanded; FileLayout saves a node's
			// path only when its state differs from this default, and toggles it back on restore.
			if (!IsEnum(icon)) node.Expand();

			node.Tag = new NodeData();
			pending_positions.Add(node.Tag);
			try
			{
				int startline = ce.StartPoint.Line;
				int endline = ce.EndPoint.Line;
				// Every queued tag, this one and any whose own read failed, gets this element's
				// lines.
				foreach (NodeData positions in pending_positions)
				{
					positions.start = startline;
					positions.end = endline;
				}
				if (initial_node == null)
					if (Utils.Between(startline, current_line, endline))
						initial_node = node;
				// The queue is cleared only on success; an exception from the position reads skips
				// this, and the node keeps its default lines until a later element succeeds.
				pending_positions.Clear();
			}
			catch (Exception)
			{
			}

			return node;
		}

		public static bool IsEnum(NodeIcons icon)
		{
			return IsEnum((int)icon);
		}
		/// <summary>
		/// Matches ENUM (16) with any of the four access values, 16 to 19.
		/// </summary>
		public static bool IsEnum(int icon)
		{
			return Utils.Between(16, icon, 19);
		}
	}
}
