// Stand-in for Visual Studio's code model of a document (EnvDTE.ProjectItem.FileCodeModel, the
// CodeElements in it: CodeNamespace, CodeClass, CodeStruct, CodeInterface, CodeEnum, CodeDelegate,
// CodeFunction, CodeProperty, CodeVariable, CodeParameter, CodeTypeRef): not Visual Studio, a
// plain replacement so the add-in runs. A C# document's text is parsed by Roslyn whenever it has
// changed; languages without a parser here have no code model (FileCodeModel is null). An element
// read after an edit stands for the element of the same kind and full name (and place among those
// of that name) in the new text; a base type is found only among the types of the same file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace VisualStudio
{
	/// <summary>A document as an item of a project.</summary>
	[StandIn(typeof(EnvDTE.ProjectItem))]
	public sealed class ProjectItem
	{
		FileCodeModel code_model;

		internal ProjectItem(Document document)
		{
			Document = document;
		}

		public Document Document { get; private set; }
		public string Name { get { return Document.Name; } }

		/// <summary>The code model of a C# document; null for other languages.</summary>
		public FileCodeModel FileCodeModel
		{
			get
			{
				// Only a document whose language is "CSharp" gets a code model in this stub, and
				// any other language gives null. Visual Studio also gives Visual Basic and C++
				// files a FileCodeModel.
				if (Document.Language != "CSharp")
					return null;
				lock (this)
					return code_model ?? (code_model = new FileCodeModel(Document));
			}
		}
	}

	[StandIn(typeof(EnvDTE.FileCodeModel))]
	public sealed class FileCodeModel
	{
		readonly Document document;
		Model model;

		internal FileCodeModel(Document document)
		{
			this.document = document;
		}

		public CodeElements CodeElements { get { return Current.Root; } }

		/// <summary>The parse of the document's text as it is now.</summary>
		internal Model Current
		{
			get
			{
				string text = document.Text;
				lock (this)
				{
					if (model == null || !ReferenceEquals(model.Text, text) && model.Text != text)
						model = new Model(this, text);
					return model;
				}
			}
		}

		internal Document Document { get { return document; } }

		internal TextPoint Point(int pos)
		{
			return new TextPoint(document.TextDocument, pos);
		}

		/// <summary>The innermost element of that kind holding the position, or null.</summary>
		internal CodeElementBase ElementAt(int pos, vsCMElement scope)
		{
			CodeElementBase found = null;
			foreach (CodeElementBase e in Current.All)
				if (e.kind == scope && e.start <= pos && pos <= e.end && (found == null || e.start >= found.start))
					found = e;
			return found;
		}

		/// <summary>Inserts text at a position of the document, as the editor does.</summary>
		internal void Insert(int pos, string text)
		{
			new EditPoint(document.TextDocument, pos).Insert(text);
		}
	}

	/// <summary>One parse of a text: its elements, top level and all in document order.</summary>
	sealed class Model
	{
		public readonly FileCodeModel Owner;
		public readonly string Text;
		public readonly CodeElements Root;
		public readonly List<CodeElementBase> All = new List<CodeElementBase>();

		public Model(FileCodeModel owner, string text)
		{
			Owner = owner;
			Text = text;
			CompilationUnitSyntax unit = (CompilationUnitSyntax)CSharpSyntaxTree.ParseText(text).GetRoot();
			Root = Elements(null, unit.Members);
		}

		/// <summary>The element with that key, the index-th of those with it.</summary>
		public CodeElementBase Find(string key, int index)
		{
			foreach (CodeElementBase e in All)
				if (e.key == key && e.index == index)
					return e;
			return null;
		}

		public CodeElements Elements(CodeElementBase parent, IEnumerable<SyntaxNode> nodes)
		{
			List<CodeElementBase> list = new List<CodeElementBase>();
			foreach (SyntaxNode node in nodes)
			{
				if (node is BaseFieldDeclarationSyntax)
				{
					BaseFieldDeclarationSyntax field = (BaseFieldDeclarationSyntax)node;
					foreach (VariableDeclaratorSyntax v in field.Declaration.Variables)
						list.Add(Make(parent, node, v.Identifier.Text));
				}
				else
				{
					CodeElementBase e = Make(parent, node, null);
					if (e != null)
						list.Add(e);
				}
			}
			return new CodeElements(list);
		}

		CodeElementBase Make(CodeElementBase parent, SyntaxNode node, string variable)
		{
			CodeElementBase e;
			if (node is NamespaceDeclarationSyntax)
				e = new CodeNamespaceElement { kind = vsCMElement.vsCMElementNamespace };
			else if (node is ClassDeclarationSyntax)
				e = new CodeClassElement { kind = vsCMElement.vsCMElementClass };
			else if (node is StructDeclarationSyntax)
				e = new CodeStructElement { kind = vsCMElement.vsCMElementStruct };
			else if (node is InterfaceDeclarationSyntax)
				e = new CodeInterfaceElement { kind = vsCMElement.vsCMElementInterface };
			else if (node is EnumDeclarationSyntax)
				e = new CodeEnumElement { kind = vsCMElement.vsCMElementEnum };
			else if (node is DelegateDeclarationSyntax)
				e = new CodeDelegateElement { kind = vsCMElement.vsCMElementDelegate };
			else if (node is BaseMethodDeclarationSyntax)
				e = new CodeFunctionElement { kind = vsCMElement.vsCMElementFunction };
			else if (node is BasePropertyDeclarationSyntax && !(node is EventDeclarationSyntax))
				e = new CodePropertyElement { kind = vsCMElement.vsCMElementProperty };
			else if (node is FieldDeclarationSyntax || node is EnumMemberDeclarationSyntax)
				e = new CodeVariableElement { kind = vsCMElement.vsCMElementVariable };
			else if (node is EventFieldDeclarationSyntax || node is EventDeclarationSyntax)
				e = new CodeEventElement { kind = vsCMElement.vsCMElementEvent };
			else if (node is ParameterSyntax)
				e = new CodeParameterElement { kind = vsCMElement.vsCMElementParameter };
			else
				return null;
			e.Init(this, parent, node, variable);
			All.Add(e);
			BaseMethodDeclarationSyntax method = node as BaseMethodDeclarationSyntax;
			e.parameters = Elements(e, method != null ? method.ParameterList.Parameters : new SeparatedSyntaxList<ParameterSyntax>());
			e.members = Elements(e, Children(node));
			return e;
		}

		static IEnumerable<SyntaxNode> Children(SyntaxNode node)
		{
			if (node is NamespaceDeclarationSyntax)
				return ((NamespaceDeclarationSyntax)node).Members;
			if (node is TypeDeclarationSyntax)
				return ((TypeDeclarationSyntax)node).Members;
			if (node is EnumDeclarationSyntax)
				return ((EnumDeclarationSyntax)node).Members;
			return new SyntaxNode[0];
		}

		/// <summary>The types of this file a base list names (by full name, or by name).</summary>
		public CodeElements Types(BaseListSyntax bases, vsCMElement kind)
		{
			List<CodeElementBase> list = new List<CodeElementBase>();
			if (bases != null)
				foreach (BaseTypeSyntax b in bases.Types)
				{
					string written = b.Type.ToString();
					CodeElementBase found = null;
					foreach (CodeElementBase e in All)
						if (e.kind == kind && (e.full_name == written || e.full_name.EndsWith("." + written)))
							found = found ?? e;
					if (found != null)
						list.Add(found);
				}
			return new CodeElements(list);
		}
	}

	[StandIn(typeof(EnvDTE.CodeElements))]
	public sealed class CodeElements
	{
		readonly List<CodeElementBase> list;

		internal CodeElements(List<CodeElementBase> list)
		{
			this.list = list;
		}

		public int Count { get { return list.Count; } }

		/// <summary>By 1-based position or by name.</summary>
		public CodeElementBase Item(object index)
		{
			if (index is int && (int)index >= 1 && (int)index <= list.Count)
				return list[(int)index - 1];
			foreach (CodeElementBase e in list)
				if (e.name == index as string)
					return e;
			throw new ArgumentException("No code element " + index + ".", "index");
		}

		public IEnumerator GetEnumerator()
		{
			return Proxy.WrapEach(list);
		}

		internal List<CodeElementBase> List { get { return list; } }
	}

	/// <summary>
	/// What every kind of element has; a subclass names the interfaces of its kind. An element
	/// of an older parse answers as the same element of the current one (Live).
	/// </summary>
	public abstract class CodeElementBase
	{
		internal Model model;
		internal SyntaxNode node;
		internal CodeElementBase parent;
		internal vsCMElement kind;
		internal string name, full_name, key;
		internal int index, start, end;
		internal vsCMAccess access;
		internal bool is_shared;
		internal CodeElements members, parameters;

		internal void Init(Model model, CodeElementBase parent, SyntaxNode node, string variable)
		{
			this.model = model;
			this.parent = parent;
			this.node = node;
			name = variable ?? NameOf(node);
			full_name = parent == null ? name : parent.full_name + "." + name;
			key = kind + " " + full_name;
			foreach (CodeElementBase e in model.All)
				if (e.key == key)
					index++;
			// The element starts after its attributes.
			MemberDeclarationSyntax member = node as MemberDeclarationSyntax;
			start = member != null && member.AttributeLists.Count > 0 ? member.AttributeLists.Last().GetLastToken().GetNextToken().SpanStart : node.SpanStart;
			end = node.Span.End;
			SyntaxTokenList modifiers = member != null ? member.Modifiers : default(SyntaxTokenList);
			access = AccessOf(modifiers, node, parent);
			is_shared = modifiers.Any(SyntaxKind.StaticKeyword) || modifiers.Any(SyntaxKind.ConstKeyword) || node is EnumMemberDeclarationSyntax;
		}

		static string NameOf(SyntaxNode node)
		{
			if (node is NamespaceDeclarationSyntax) return ((NamespaceDeclarationSyntax)node).Name.ToString();
			if (node is BaseTypeDeclarationSyntax) return ((BaseTypeDeclarationSyntax)node).Identifier.Text;
			if (node is DelegateDeclarationSyntax) return ((DelegateDeclarationSyntax)node).Identifier.Text;
			if (node is MethodDeclarationSyntax) return ((MethodDeclarationSyntax)node).Identifier.Text;
			if (node is ConstructorDeclarationSyntax) return ((ConstructorDeclarationSyntax)node).Identifier.Text;
			if (node is DestructorDeclarationSyntax) return "~" + ((DestructorDeclarationSyntax)node).Identifier.Text;
			if (node is OperatorDeclarationSyntax) return "operator " + ((OperatorDeclarationSyntax)node).OperatorToken.Text;
			if (node is ConversionOperatorDeclarationSyntax) return "operator " + ((ConversionOperatorDeclarationSyntax)node).Type;
			if (node is PropertyDeclarationSyntax) return ((PropertyDeclarationSyntax)node).Identifier.Text;
			if (node is IndexerDeclarationSyntax) return "this";
			if (node is EventDeclarationSyntax) return ((EventDeclarationSyntax)node).Identifier.Text;
			if (node is EnumMemberDeclarationSyntax) return ((EnumMemberDeclarationSyntax)node).Identifier.Text;
			if (node is ParameterSyntax) return ((ParameterSyntax)node).Identifier.Text;
			if (node is AccessorDeclarationSyntax) return ((AccessorDeclarationSyntax)node).Keyword.Text;
			return node.ToString();
		}

		/// <summary>C#'s access: as written, else what the place gives (private in a class or struct, public in an interface or enum, internal at namespace level).</summary>
		static vsCMAccess AccessOf(SyntaxTokenList modifiers, SyntaxNode node, CodeElementBase parent)
		{
			bool is_public = modifiers.Any(SyntaxKind.PublicKeyword), is_protected = modifiers.Any(SyntaxKind.ProtectedKeyword);
			bool is_internal = modifiers.Any(SyntaxKind.InternalKeyword), is_private = modifiers.Any(SyntaxKind.PrivateKeyword);
			if (is_public) return vsCMAccess.vsCMAccessPublic;
			if (is_protected && is_internal) return vsCMAccess.vsCMAccessProjectOrProtected;
			if (is_protected) return vsCMAccess.vsCMAccessProtected;
			if (is_internal) return vsCMAccess.vsCMAccessProject;
			if (is_private) return vsCMAccess.vsCMAccessPrivate;
			if (node is NamespaceDeclarationSyntax || parent != null && (parent.kind == vsCMElement.vsCMElementInterface || parent.kind == vsCMElement.vsCMElementEnum))
				return vsCMAccess.vsCMAccessPublic;
			if (parent == null || parent.kind == vsCMElement.vsCMElementNamespace)
				return vsCMAccess.vsCMAccessProject;
			return vsCMAccess.vsCMAccessPrivate;
		}

		/// <summary>This element in the parse of the text as it is now.</summary>
		internal CodeElementBase Live
		{
			get
			{
				Model current = model.Owner.Current;
				if (current == model)
					return this;
				CodeElementBase e = current.Find(key, index);
				if (e == null)
					throw new COMException("The code element " + full_name + " is no longer in the file.");
				return e;
			}
		}

		public vsCMElement Kind { get { return kind; } }
		public string Name { get { return Live.name; } }
		public string FullName { get { return Live.full_name; } }
		public string Language { get { return CodeModelLanguageConstants.vsCMLanguageCSharp; } }
		public vsCMAccess Access { get { return Live.access; } }
		public bool IsShared { get { return Live.is_shared; } }
		public TextPoint StartPoint { get { CodeElementBase e = Live; return e.model.Owner.Point(e.start); } }
		public TextPoint EndPoint { get { CodeElementBase e = Live; return e.model.Owner.Point(e.end); } }
		public CodeElements Members { get { return Live.members; } }

		/// <summary>A class's base class, an interface's base interfaces (of this file).</summary>
		public CodeElements Bases
		{
			get
			{
				CodeElementBase e = Live;
				BaseListSyntax bases = ((BaseTypeDeclarationSyntax)e.node).BaseList;
				if (e.kind != vsCMElement.vsCMElementClass && e.kind != vsCMElement.vsCMElementInterface)
					bases = null;
				return e.model.Types(bases, e.kind);
			}
		}

		/// <summary>The interfaces (of this file) a class or struct names.</summary>
		public CodeElements ImplementedInterfaces
		{
			get
			{
				CodeElementBase e = Live;
				return e.model.Types(((BaseTypeDeclarationSyntax)e.node).BaseList, vsCMElement.vsCMElementInterface);
			}
		}

		public override string ToString()
		{
			return full_name;
		}
	}

	[StandIn(typeof(EnvDTE.CodeNamespace), typeof(EnvDTE.CodeElement))]
	public sealed class CodeNamespaceElement : CodeElementBase {}

	[StandIn(typeof(EnvDTE.CodeClass), typeof(EnvDTE.CodeType), typeof(EnvDTE.CodeElement))]
	public sealed class CodeClassElement : CodeElementBase
	{
		/// <summary>
		/// Adds an empty function to the class: at its beginning (Position 0), its end (-1), or
		/// after its Position-th member. A function that returns something returns the type's
		/// default value.
		/// </summary>
		public CodeFunctionElement AddFunction(string Name, vsCMFunction Kind, object Type, object Position, vsCMAccess Access, object Location)
		{
			CodeClassElement c = (CodeClassElement)Live;
			string text = c.model.Text;
			TypeDeclarationSyntax type = (TypeDeclarationSyntax)c.node;
			// A Position that is not an int counts as -1 here, so the function goes to the end of
			// the class. Visual Studio also takes a CodeElement as Position and adds the function
			// right after it. When Position is left out, Visual Studio adds the function at the
			// beginning, since the default is 0.
			int after, position = Position is int ? (int)Position : -1;
			List<CodeElementBase> members = c.members.List;
			if (position == 0 || members.Count == 0 && position == -1)
				after = type.OpenBraceToken.SpanStart;
			else
				after = members[position == -1 || position > members.Count ? members.Count - 1 : position - 1].end;
			int line_end = text.IndexOf('\n', after);
			int pos = line_end == -1 ? text.Length : line_end;
			if (pos > 0 && text[pos - 1] == '\r')
				pos--;

			string nl = text.Contains("\r\n") ? "\r\n" : "\n";
			int line_start = text.LastIndexOf('\n', Math.Max(type.SpanStart - 1, 0)) + 1;
			string indent = text.Substring(line_start, type.SpanStart - line_start) + "\t";
			// Type is read only as a CodeTypeRef or as text. A vsCMTypeRef constant, which Visual
			// Studio turns into the type's keyword, becomes its enum name here. So vsCMTypeRefInt
			// writes "vsCMTypeRefInt Name()" with a "return null;" body, because KindOf sees an
			// unknown code type, instead of "int Name()" returning 0.
			string type_name = TypeName(Proxy.Unwrap(Type));
			string header = AccessText(Access) + (Kind == vsCMFunction.vsCMFunctionConstructor ? "" : type_name + " ") + Name + "()";
			string body = "";
			if (type_name != "void" && Kind != vsCMFunction.vsCMFunctionConstructor)
				body = indent + "\t" + "return " + DefaultValue(type_name) + ";" + nl;
			model.Owner.Insert(pos, nl + indent + header + " {" + nl + body + indent + "}");
			return (CodeFunctionElement)model.Owner.Current.All.Find(e => e.start == pos + nl.Length + indent.Length && e.kind == vsCMElement.vsCMElementFunction);
		}

		static string TypeName(object type)
		{
			if (type is CodeTypeRefElement)
				return ((CodeTypeRefElement)type).AsString;
			return type.ToString();
		}

		static string DefaultValue(string type_name)
		{
			switch (CodeTypeRefElement.KindOf(type_name))
			{
			case vsCMTypeRef.vsCMTypeRefBool: return "false";
			case vsCMTypeRef.vsCMTypeRefChar: return "'\\0'";
			case vsCMTypeRef.vsCMTypeRefByte: case vsCMTypeRef.vsCMTypeRefShort: case vsCMTypeRef.vsCMTypeRefInt: case vsCMTypeRef.vsCMTypeRefLong:
			case vsCMTypeRef.vsCMTypeRefFloat: case vsCMTypeRef.vsCMTypeRefDouble: case vsCMTypeRef.vsCMTypeRefDecimal:
				return "0";
			default: return "null";
			}
		}

		internal static string AccessText(vsCMAccess access)
		{
			switch (access)
			{
			case vsCMAccess.vsCMAccessPublic: return "public ";
			case vsCMAccess.vsCMAccessProtected: return "protected ";
			case vsCMAccess.vsCMAccessProject: return "internal ";
			case vsCMAccess.vsCMAccessProjectOrProtected: return "protected internal ";
			case vsCMAccess.vsCMAccessPrivate: return "private ";
			default: return "";
			}
		}
	}

	[StandIn(typeof(EnvDTE.CodeStruct), typeof(EnvDTE.CodeType), typeof(EnvDTE.CodeElement))]
	public sealed class CodeStructElement : CodeElementBase {}

	[StandIn(typeof(EnvDTE.CodeInterface), typeof(EnvDTE.CodeType), typeof(EnvDTE.CodeElement))]
	public sealed class CodeInterfaceElement : CodeElementBase {}

	[StandIn(typeof(EnvDTE.CodeEnum), typeof(EnvDTE.CodeType), typeof(EnvDTE.CodeElement))]
	public sealed class CodeEnumElement : CodeElementBase {}

	[StandIn(typeof(EnvDTE.CodeDelegate), typeof(EnvDTE.CodeType), typeof(EnvDTE.CodeElement))]
	public sealed class CodeDelegateElement : CodeElementBase {}

	[StandIn(typeof(EnvDTE.CodeVariable), typeof(EnvDTE.CodeElement))]
	public sealed class CodeVariableElement : CodeElementBase {}

	/// <summary>An event (EnvDTE has no interface of its own for it).</summary>
	[StandIn(typeof(EnvDTE.CodeElement))]
	public sealed class CodeEventElement : CodeElementBase {}

	[StandIn(typeof(EnvDTE.CodeParameter), typeof(EnvDTE.CodeElement))]
	public sealed class CodeParameterElement : CodeElementBase
	{
		public CodeTypeRefElement Type { get { return new CodeTypeRefElement(((ParameterSyntax)Live.node).Type.ToString()); } }
	}

	[StandIn(typeof(EnvDTE.CodeProperty), typeof(EnvDTE.CodeElement))]
	public sealed class CodePropertyElement : CodeElementBase
	{
		public CodeFunctionElement Getter { get { return Accessor(SyntaxKind.GetAccessorDeclaration); } }
		public CodeFunctionElement Setter { get { return Accessor(SyntaxKind.SetAccessorDeclaration); } }

		/// <summary>The accessor as a function; a property without it throws, as it has none.</summary>
		CodeFunctionElement Accessor(SyntaxKind accessor_kind)
		{
			CodeElementBase p = Live;
			BasePropertyDeclarationSyntax property = (BasePropertyDeclarationSyntax)p.node;
			if (property.AccessorList == null && accessor_kind == SyntaxKind.GetAccessorDeclaration)
				return Function(p, property.DescendantNodes().OfType<ArrowExpressionClauseSyntax>().First());
			if (property.AccessorList != null)
				foreach (AccessorDeclarationSyntax a in property.AccessorList.Accessors)
					if (a.Kind() == accessor_kind)
						return Function(p, a);
			throw new COMException("The property " + p.full_name + " has no " + (accessor_kind == SyntaxKind.GetAccessorDeclaration ? "get" : "set") + " accessor.");
		}

		static CodeFunctionElement Function(CodeElementBase p, SyntaxNode node)
		{
			CodeFunctionElement f = new CodeFunctionElement();
			f.model = p.model;
			f.parent = p.parent;
			f.node = node;
			f.kind = vsCMElement.vsCMElementFunction;
			f.name = p.name;
			f.full_name = p.full_name;
			f.start = node.SpanStart;
			f.end = node.Span.End;
			f.access = p.access;
			f.is_shared = p.is_shared;
			f.members = f.parameters = new CodeElements(new List<CodeElementBase>());
			return f;
		}
	}

	[StandIn(typeof(EnvDTE.CodeFunction), typeof(EnvDTE.CodeElement))]
	public sealed class CodeFunctionElement : CodeElementBase
	{
		public vsCMFunction FunctionKind
		{
			get
			{
				SyntaxNode n = Live.node;
				if (n is ConstructorDeclarationSyntax) return vsCMFunction.vsCMFunctionConstructor;
				if (n is DestructorDeclarationSyntax) return vsCMFunction.vsCMFunctionDestructor;
				if (n is OperatorDeclarationSyntax || n is ConversionOperatorDeclarationSyntax) return vsCMFunction.vsCMFunctionOperator;
				if (n.IsKind(SyntaxKind.GetAccessorDeclaration) || n is ArrowExpressionClauseSyntax) return vsCMFunction.vsCMFunctionPropertyGet;
				if (n.IsKind(SyntaxKind.SetAccessorDeclaration)) return vsCMFunction.vsCMFunctionPropertySet;
				return vsCMFunction.vsCMFunctionFunction;
			}
		}

		/// <summary>The return type (void for constructors, destructors and accessors' setters).</summary>
		public CodeTypeRefElement Type
		{
			get
			{
				SyntaxNode n = Live.node;
				if (n is MethodDeclarationSyntax) return new CodeTypeRefElement(((MethodDeclarationSyntax)n).ReturnType.ToString());
				if (n is OperatorDeclarationSyntax) return new CodeTypeRefElement(((OperatorDeclarationSyntax)n).ReturnType.ToString());
				if (n is ConversionOperatorDeclarationSyntax) return new CodeTypeRefElement(((ConversionOperatorDeclarationSyntax)n).Type.ToString());
				return new CodeTypeRefElement("void");
			}
		}

		public CodeElements Parameters { get { return Live.parameters; } }

		/// <summary>A virtual, abstract or override (not sealed) method, or an interface's.</summary>
		public bool CanOverride
		{
			get
			{
				CodeElementBase f = Live;
				MethodDeclarationSyntax m = f.node as MethodDeclarationSyntax;
				if (m == null || m.Modifiers.Any(SyntaxKind.StaticKeyword) || m.Modifiers.Any(SyntaxKind.SealedKeyword))
					return false;
				return f.parent != null && f.parent.kind == vsCMElement.vsCMElementInterface
					|| m.Modifiers.Any(SyntaxKind.VirtualKeyword) || m.Modifiers.Any(SyntaxKind.AbstractKeyword) || m.Modifiers.Any(SyntaxKind.OverrideKeyword);
			}
		}

		/// <summary>An abstract method, or an interface's.</summary>
		public bool MustImplement
		{
			get
			{
				CodeElementBase f = Live;
				MethodDeclarationSyntax m = f.node as MethodDeclarationSyntax;
				return m != null && (m.Modifiers.Any(SyntaxKind.AbstractKeyword) || f.parent != null && f.parent.kind == vsCMElement.vsCMElementInterface);
			}
		}

		/// <summary>
		/// The declaration as vsCMPrototype flags ask: [type ]name(parameters), the name full,
		/// with its class, or none; each parameter its type and/or name.
		/// </summary>
		public string get_Prototype(int Flags)
		{
			// Only the Type, NoName, Fullname, ClassName, ParamTypes and ParamNames flags are
			// read. vsCMPrototypeParamDefaultValues, vsCMPrototypeInitExpression and
			// vsCMPrototypeUniqueSignature have no effect in this stub, so parameter default
			// values never appear, though Visual Studio adds them when asked.
			vsCMPrototype flags = (vsCMPrototype)Flags;
			CodeElementBase f = Live;
			string s = "";
			if ((flags & vsCMPrototype.vsCMPrototypeType) != 0)
				s += Type.AsString + " ";
			if ((flags & vsCMPrototype.vsCMPrototypeNoName) == 0)
			{
				if ((flags & vsCMPrototype.vsCMPrototypeFullname) != 0)
					s += f.full_name;
				else if ((flags & vsCMPrototype.vsCMPrototypeClassName) != 0 && f.parent != null)
					s += f.parent.name + "." + f.name;
				else
					s += f.name;
			}
			bool types = (flags & vsCMPrototype.vsCMPrototypeParamTypes) != 0, names = (flags & vsCMPrototype.vsCMPrototypeParamNames) != 0;
			if (types || names)
			{
				List<string> ps = new List<string>();
				foreach (CodeElementBase p in Parameters.List)
					ps.Add(((types ? ((ParameterSyntax)p.node).Type.ToString() : "") + (types && names ? " " : "") + (names ? p.name : "")));
				s += "(" + string.Join(", ", ps) + ")";
			}
			return s.TrimEnd();
		}

		/// <summary>Adds "type name" to the parameter list: at its end (Position -1), or before the Position-th parameter's place.</summary>
		public CodeParameterElement AddParameter(string Name, object Type, object Position)
		{
			CodeElementBase f = Live;
			ParameterListSyntax list = ((BaseMethodDeclarationSyntax)f.node).ParameterList;
			int count = list.Parameters.Count, position = Position is int ? (int)Position : -1;
			// A vsCMTypeRef constant given as Type is written by its enum name, so Name "count"
			// with vsCMTypeRefInt inserts "vsCMTypeRefInt count" where Visual Studio writes "int
			// count". Visual Studio also takes a CodeElement as Position and adds after it, but
			// here a Position that is not an int puts the parameter at the end.
			string parameter = (Proxy.Unwrap(Type) is CodeTypeRefElement ? ((CodeTypeRefElement)Proxy.Unwrap(Type)).AsString : Type.ToString()) + " " + Name;
			if (position == -1 || position >= count)
				f.model.Owner.Insert(list.CloseParenToken.SpanStart, (count == 0 ? "" : ", ") + parameter);
			else
				f.model.Owner.Insert(list.Parameters[position].SpanStart, parameter + ", ");
			CodeElements parameters = ((CodeFunctionElement)Live).Parameters;
			return (CodeParameterElement)parameters.List[position == -1 || position >= count ? count : position];
		}
	}

	/// <summary>A type as written in the text.</summary>
	[StandIn(typeof(EnvDTE.CodeTypeRef))]
	public sealed class CodeTypeRefElement
	{
		internal CodeTypeRefElement(string as_string)
		{
			AsString = as_string;
		}

		public string AsString { get; private set; }
		public vsCMTypeRef TypeKind { get { return KindOf(AsString); } }

		internal static vsCMTypeRef KindOf(string type)
		{
			switch (type)
			{
			case "void": return vsCMTypeRef.vsCMTypeRefVoid;
			case "string": case "System.String": return vsCMTypeRef.vsCMTypeRefString;
			case "object": case "System.Object": return vsCMTypeRef.vsCMTypeRefObject;
			case "byte": case "sbyte": return vsCMTypeRef.vsCMTypeRefByte;
			case "char": return vsCMTypeRef.vsCMTypeRefChar;
			case "short": case "ushort": return vsCMTypeRef.vsCMTypeRefShort;
			case "int": case "uint": return vsCMTypeRef.vsCMTypeRefInt;
			case "long": case "ulong": return vsCMTypeRef.vsCMTypeRefLong;
			case "float": return vsCMTypeRef.vsCMTypeRefFloat;
			case "double": return vsCMTypeRef.vsCMTypeRefDouble;
			case "decimal": return vsCMTypeRef.vsCMTypeRefDecimal;
			case "bool": return vsCMTypeRef.vsCMTypeRefBool;
			}
			return type.EndsWith("]") ? vsCMTypeRef.vsCMTypeRefArray : type.EndsWith("*") ? vsCMTypeRef.vsCMTypeRefPointer : vsCMTypeRef.vsCMTypeRefCodeType;
		}
	}
}
