/*
 * Writes one attribute-marked field's value to the Windows registry and reads it back. Each
 * instance is bound to a single FieldInfo through BindField, which must happen before Store or
 * Restore. FormFullPath builds a "Hive\folders\name" string that ParsePath splits into a hive, a
 * subkey and a value name. StoreValue and RestoreValue recurse over the field's type. Primitives,
 * strings, booleans and enums become single values, while arrays and struct-like types become one
 * value per element or field under dotted names. RegistryStore.throw_on_store_fail decides whether
 * failures are thrown or swallowed.
 */
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Win32;
using System;

namespace eldanix
{
	[AttributeUsage(AttributeTargets.Field)]
	[ComVisible(false)]
	#pragma warning disable 1591
	public class SaveInRegistryAttribute : Attribute
	{
		/// <summary>
		/// Sentinel written in place of a null string; RestoreValue turns it back into null.
		/// </summary>
		const string null_string = "null_9E130440-7FA1-4867-B1EE-8690FF51BF74";
		RegistryHive hive;
		string path;
		string value_name;
		/// <summary>
		/// True when no fixed location was given, so FormFullPath takes the caller's path as the
		/// prefix instead of hive and this.path.
		/// </summary>
		bool incomplete;
		/// <summary>
		/// The single field this attribute reads and writes, set by BindField.
		/// </summary>
		FieldInfo fi;
		
		public SaveInRegistryAttribute(RegistryHive hive, string path, string value_name)
		{
			this.hive = hive;
			this.path = path;
			this.value_name = value_name;
			incomplete = false;
		}
		
		public SaveInRegistryAttribute(string path, string value_name)
		{
			hive = RegistryHive.CurrentUser;
			this.path = path;
			this.value_name = value_name;
			incomplete = false;
		}
		
		public SaveInRegistryAttribute(string value_name)
		{
			this.value_name = value_name;
			incomplete = true;
		}
		
		public SaveInRegistryAttribute()
		{
			incomplete = true;
		}
		
		/// <summary>
		/// Binding is idempotent for the same field; binding a second, different field throws, so
		/// one attribute instance serves exactly one field.
		/// </summary>
		internal void BindField(FieldInfo fi)
		{
			if(this.fi != null && this.fi != fi)
			{
				throw new Exception("Mismatched fields.");
			}
			this.fi = fi;
		}
		
		string FormFullPath(string path)
		{
			if(fi == null)
			{
				throw new Exception("Field not binded.");
			}
			// A missing value name falls back to the field name and is kept, so later calls reuse
			// it.
			if(value_name == null)
			{
				value_name = fi.Name;
			}
			
			// Example: hive CurrentUser, path "App", field Width with no value name gives
			// "CurrentUser\Software\Utilities\RegistryStore\App\Width". In the incomplete case the
			// caller's path must itself begin with a hive name for ParsePath to accept it.
			return incomplete ? path + "\\" + value_name : hive + "\\Software\\Utilities\\RegistryStore\\" + this.path + "\\" + value_name;
		}
		
		internal void Store(object me, string path)
		{
			string[] folders;
			RegistryHive hive;
			string value_name;
			
			ParsePath(FormFullPath(path), out hive, out folders, out value_name);
			
			// CreateSubKey opens the key or creates the whole folder chain if absent.
			using(RegistryKey regkey = Utils.RegistryKeyFromRegistryHive(hive).CreateSubKey(Utils.FormList(folders, "\\")))
			{
				StoreValue(regkey, value_name, fi.GetValue(me), fi.FieldType);
			}
		}
		
		/// <summary>
		/// A null value has no runtime type, so the private Null marker type routes it to the
		/// branch that writes "null".
		/// </summary>
		static void StoreValue(RegistryKey regkey, string value_name, object value)
		{
			StoreValue(regkey, value_name, value, value != null ? value.GetType() : typeof(Null));
		}
		
		static void StoreValue(RegistryKey regkey, string value_name, object value, System.Type type)
		{
			try
			{
				string string_value_name = value_name;
				// The stored name is the logical name plus type and a hex hash of both, so the
				// same field saved under a different type is read from a different value. Example:
				// "Width$System.Int32$" followed by eight hex digits.
				value_name = value_name + "$" + type.ToString() + "$";
				value_name = value_name + value_name.GetHashCode().ToString("x8");
				switch(type.ToString())
				{
					case "System.Byte":
					case "System.SByte":
					case "System.Int16":
					case "System.UInt16":
					case "System.Char":
					case "System.Int32":
					{
						// Small integral types and Char are widened to Int32 and saved as a DWORD;
						// RestoreValue narrows them back through IConvertible.
						regkey.SetValue(value_name, ((IConvertible)value).ToInt32(System.Globalization.NumberFormatInfo.InvariantInfo));
						break;
					}
					case "System.UInt32":
					case "System.Int64":
					case "System.UInt64":
					case "System.Single":
					case "System.Double":
					case "System.Decimal":
					{
						// Wider and floating types are saved as text written with the current
						// culture, and the restore side parses them with the current culture too,
						// so a culture change between runs can cause a FormatException. Floats and
						// doubles use the round-trip format, so they read back unchanged.
						regkey.SetValue(value_name, value is float || value is double ? ((IFormattable)value).ToString("R", null) : value.ToString());
						break;
					}
					case "System.String":
					{
						// Null strings cannot be written directly, so the sentinel is stored
						// instead.
						if(value == null)
						{
							value = null_string;
						}
						regkey.SetValue(value_name, value.ToString());
						break;
					}
					case "System.Boolean":
					{
						regkey.SetValue(value_name, (bool)value ? "true" : "false");
						break;
					}
					default:
					{
						if(type.IsArray)
						{
							if(value == null)
							{
								regkey.SetValue(value_name, "null");
							}
							else
							{
								Array array = (Array)value;
								if(array.Rank > 1)
								{
									throw new Exception("'" + string_value_name + "' array's rank is higher than one.");
								}
								// The array's own value holds its length, and each element is
								// stored recursively as name.0, name.1 and so on. Example:
								// int[]{5,7} named Sizes writes 2, then Sizes.0 = 5 and Sizes.1 =
								// 7.
								regkey.SetValue(value_name, array.Length);
								for(int i = 0; i < array.Length; i++)
								{
									StoreValue(regkey, string_value_name + "." + i, array.GetValue(i), array.GetType().GetElementType());
								}
							}
						}
						else
						{
							if(type.IsEnum)
							{
								// Enums are saved by their ToString name and parsed back with
								// Enum.Parse.
								regkey.SetValue(value_name, value.ToString());
							}
							else
							{
								// Value types and classes tagged StoreLikeStructAttribute are
								// flattened: every instance field, public or not, except those
								// with DontStoreAttribute, is stored as name.field.
								if(type.IsValueType || Attribute.IsDefined(type, typeof(StoreLikeStructAttribute)))
								{
									foreach(FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
									{
										if(!Attribute.IsDefined(field, typeof(DontStoreAttribute)))
										{
											StoreValue(regkey, string_value_name + "." + field.Name, field.GetValue(value), field.FieldType);
										}
									}
								}
								else
								{
									if(typeof(Null).Equals(type))
									{
										regkey.SetValue(value_name, "null");
									}
									else
									{
										// Any other reference type is skipped silently unless
										// throw_on_store_fail is set.
										if(RegistryStore.throw_on_store_fail)
										{
											throw new Exception("Type '" + type.ToString() + "' cannot be stored.");
										}
									}
								}
							}
						}
						break;
					}
				}
			}
			catch(Exception ex)
			{
				// With the flag off, every storage error, including the rank check above, is
				// swallowed and the write is left partial.
				if(RegistryStore.throw_on_store_fail)
				{
					throw ex;
				}
			}
		}
		
		/// <summary>
		/// Paths are tried in order and the first one that restores successfully wins; false means
		/// none did and the field keeps its value.
		/// </summary>
		internal bool Restore(object me, string[] paths)
		{
			string[] folders;
			RegistryHive hive;
			string value_name;
			foreach(string path in paths)
			{
				ParsePath(FormFullPath(path), out hive, out folders, out value_name);
				using(RegistryKey regkey = Utils.RegistryKeyFromRegistryHive(hive).CreateSubKey(Utils.FormList(folders, "\\")))
				{
					if(RestoreValue(regkey, value_name, fi, me))
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// A missing registry value surfaces as NullReferenceException, because GetValue returns
		/// null. That case, bad text and out-of-range numbers all count as "not restored". Other
		/// errors are rethrown only when throw_on_store_fail is set.
		/// </summary>
		static bool RestoreValue(RegistryKey regkey, string value_name, FieldInfo field, object obj)
		{
			try
			{
				field.SetValue(obj, RestoreValue(regkey, value_name, field.FieldType));
			}
			catch(NullReferenceException)
			{
				return false;
			}
			catch(FormatException)
			{
				return false;
			}
			catch(OverflowException)
			{
				return false;
			}
			catch(Exception ex)
			{
				if(RegistryStore.throw_on_store_fail)
				{
					throw ex;
				}
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Mirrors StoreValue's naming and type cases, so both must change together. Unlike the
		/// store side, unsupported types always throw here.
		/// </summary>
		static object RestoreValue(RegistryKey regkey, string value_name, System.Type type)
		{
			string string_value_name = value_name;
			
			value_name = value_name + "$" + type.ToString() + "$";
			value_name = value_name + value_name.GetHashCode().ToString("x8");
			switch(type.ToString())
			{
				case "System.Byte":
				{
					return (regkey.GetValue(value_name) as IConvertible).ToByte(System.Globalization.NumberFormatInfo.InvariantInfo);
				}
				case "System.SByte":
				{
					return (regkey.GetValue(value_name) as IConvertible).ToSByte(System.Globalization.NumberFormatInfo.InvariantInfo);
				}
				case "System.Int16":
				{
					return (regkey.GetValue(value_name) as IConvertible).ToInt16(System.Globalization.NumberFormatInfo.InvariantInfo);
				}
				case "System.UInt16":
				{
					return (regkey.GetValue(value_name) as IConvertible).ToUInt16(System.Globalization.NumberFormatInfo.InvariantInfo);
				}
				case "System.Char":
				{
					return (regkey.GetValue(value_name) as IConvertible).ToChar(System.Globalization.NumberFormatInfo.InvariantInfo);
				}
				case "System.Int32":
				{
					return (regkey.GetValue(value_name) as IConvertible).ToInt32(System.Globalization.NumberFormatInfo.InvariantInfo);
				}
				case "System.UInt32":
				{
					return uint.Parse(regkey.GetValue(value_name).ToString());
				}
				case "System.Int64":
				{
					return long.Parse(regkey.GetValue(value_name).ToString());
				}
				case "System.UInt64":
				{
					return ulong.Parse(regkey.GetValue(value_name).ToString());
				}
				case "System.Single":
				{
					return float.Parse(regkey.GetValue(value_name).ToString());
				}
				case "System.Double":
				{
					return double.Parse(regkey.GetValue(value_name).ToString());
				}
				case "System.Decimal":
				{
					return decimal.Parse(regkey.GetValue(value_name).ToString());
				}
				case "System.String":
				{
					string value = regkey.GetValue(value_name).ToString();
					if(value == null_string)
					{
						value = null;
					}
					return value;
				}
				case "System.Boolean":
				{
					return regkey.GetValue(value_name).ToString().Trim().ToLower() == "true";
				}
			}
			if(type.IsArray)
			{
				if(type.GetArrayRank() > 1)
				{
					throw new Exception("'" + string_value_name + "' array's rank is higher than one.");
				}
				
				object array;
				if((array = regkey.GetValue(value_name)) == null)
				{
					// Raised deliberately so the caller treats a missing array like any other
					// missing value.
					throw new NullReferenceException();
				}
				if(array is String && array.Equals("null"))
				{
					return null;
				}
				// A non-null array value is expected to be the DWORD length written by StoreValue.
				int	item_num = (int)array;
				Array result_array = Array.CreateInstance(type.GetElementType(), item_num);
				for(int i = 0; i < item_num; i++)
				{
					result_array.SetValue(RestoreValue(regkey, string_value_name + "." + i, type.GetElementType()), i);
				}
				return result_array;
			}
			else
			{
				if(type.IsEnum)
				{
					return Enum.Parse(type, regkey.GetValue(value_name).ToString());
				}
				else
				{
					if(type.IsValueType || Attribute.IsDefined(type, typeof(StoreLikeStructAttribute)))
					{
						// Value types start from a boxed default, obtained as the first element of
						// a fresh one-element array. Struct-like classes need a public
						// parameterless constructor. Fields are then set on that same boxed or new
						// object.
						object obj = type.IsValueType ? Array.CreateInstance(type, 1).GetValue(0) : type.GetConstructor(Type.EmptyTypes).Invoke(null);
						foreach(FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
						{
							if(!Attribute.IsDefined(field, typeof(DontStoreAttribute)))
							{
								field.SetValue(obj, RestoreValue(regkey, string_value_name + "." + field.Name, field.FieldType));
							}
						}
						return obj;
					}
				}
			}
			throw new Exception("Type '" + type.ToString() + "' cannot be restored.");
		}
		
		/// <summary>
		/// Both backslash and slash separate parts. The first part is the hive name, matched
		/// case-insensitively, and the last part is the value name. Everything between becomes the
		/// folder list, which is empty for a two-part path.
		/// </summary>
		void ParsePath(string path, out RegistryHive hive, out string[] folders, out string value_name)
		{
			string[] parts = path.Split(new char[]{'\\','/'});
			if(parts.Length < 2)
			{
				throw new Exception("Invalid path.");
			}
			hive = (RegistryHive)Enum.Parse(typeof(RegistryHive), parts[0], true);
			value_name = parts[parts.GetUpperBound(0)];
			folders = new string[parts.Length - 2];
			Array.Copy(parts, 1, folders, 0, parts.Length - 2);
		}
		
		/// <summary>
		/// Marker type only; its private constructor keeps it from ever being instantiated.
		/// </summary>
		sealed class Null
		{
			Null()
			{
			}
		}
	}
	#pragma warning restore 1591
}
