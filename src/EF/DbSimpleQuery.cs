using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using MediaManager.Model;

namespace MediaManager.EF
{
	/// <summary>
	/// The read side of one set of the store: the entities of the set's XML file, read into
	/// memory on the first query of the context. Queries run on these entities; a query returns
	/// the same instances each time within one context.
	/// </summary>
	public class DbSimpleQuery<T> where T : class
	{
		protected const string ItemElement = "Item";
		private const string NullAttribute = "IsNull";
		private const string Base64Attribute = "IsBase64";

		/// <summary>
		/// The stored properties: public ones with a public getter and setter, of a simple type
		/// (numbers, text, enums, dates, ...), and not marked [XmlIgnore]. Object references and
		/// lists are not stored.
		/// </summary>
		protected static readonly PropertyInfo[] StoredProperties = typeof(T)
			.GetProperties(BindingFlags.Public | BindingFlags.Instance)
			.Where(p => p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
			.Where(p => IsStoredType(p.PropertyType) && !p.IsDefined(typeof(XmlIgnoreAttribute), true))
			.GroupBy(p => p.Name)
			.Select(g => g.First())
			.ToArray();

		private readonly object syncRoot = new object();
		private readonly Dictionary<int, T> attached = new Dictionary<int, T>();
		private List<T> items;

		internal DbSimpleQuery(string name)
		{
			Name = name;
		}

		/// <summary>
		/// The name of the set; its file is Name.xml in MoDb.DataFolder.
		/// </summary>
		public string Name { get; }

		internal string FilePath => Path.Combine(MoDb.DataFolder, Name + ".xml");

		/// <summary>
		/// The entities of the set as this context knows them.
		/// </summary>
		protected List<T> Items
		{
			get
			{
				lock (syncRoot)
				{
					if (items == null)
					{
						XDocument document;
						lock (MoDb.FileLock)
						{
							document = ReadDocument();
						}

						items = document.Root.Elements(ItemElement).Select(ToEntity).ToList();
					}

					return items;
				}
			}
		}

		public Task<List<T>> ToListAsync(CancellationToken cancellationToken = default)
		{
			return Task.Run(() => Snapshot(), cancellationToken);
		}

		public Task<int> CountAsync()
		{
			return Task.Run(() => Snapshot().Count);
		}

		public Task<int> CountAsync(Func<T, bool> predicate)
		{
			return Task.Run(() => Snapshot().Count(predicate));
		}

		public Task<T> FirstOrDefaultAsync(Func<T, bool> predicate)
		{
			return Task.Run(() => Snapshot().FirstOrDefault(predicate));
		}

		public Task<List<T>> WhereAsync(Func<T, bool> predicate)
		{
			return Task.Run(() => Snapshot().Where(predicate).ToList());
		}

		/// <summary>
		/// Makes the context use these instances for the stored entities with the same Ids, so that
		/// queries give them instead of new ones. Nothing is written.
		/// </summary>
		public void AttachRange(IEnumerable<T> entities)
		{
			lock (syncRoot)
			{
				foreach (var entity in entities.Where(e => GetId(e) > 0))
				{
					var id = GetId(entity);
					attached[id] = entity;

					var index = items?.FindIndex(i => GetId(i) == id) ?? -1;
					if (index >= 0)
					{
						items[index] = entity;
					}
				}
			}
		}

		protected List<T> Snapshot()
		{
			var list = Items;
			lock (syncRoot)
			{
				return list.ToList();
			}
		}

		/// <summary>
		/// Brings the context's entities in line with a save: adds the inserted ones, drops the
		/// removed ones.
		/// </summary>
		protected void OnSaved(IEnumerable<T> added, IEnumerable<int> removedIds)
		{
			lock (syncRoot)
			{
				if (items == null)
				{
					return;
				}

				var removed = new HashSet<int>(removedIds);
				items.RemoveAll(i => removed.Contains(GetId(i)));
				items.AddRange(added);
			}
		}

		/// <summary>
		/// Reads the set's file; a missing file is an empty set. Call with MoDb.FileLock held.
		/// </summary>
		protected XDocument ReadDocument()
		{
			var path = FilePath;
			if (!File.Exists(path))
			{
				return new XDocument(new XElement(Name));
			}

			return XDocument.Load(path, LoadOptions.PreserveWhitespace);
		}

		protected static int GetId(T entity)
		{
			return ((EntityBase)(object)entity).Id;
		}

		protected static void SetId(T entity, int id)
		{
			((EntityBase)(object)entity).Id = id;
		}

		protected static int GetId(XElement record)
		{
			return int.TryParse((string)record.Element(nameof(EntityBase.Id)), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : 0;
		}

		protected static XElement ToRecord(T entity)
		{
			var record = new XElement(ItemElement);
			foreach (var property in StoredProperties)
			{
				var element = new XElement(property.Name);
				var value = property.GetValue(entity);
				if (value == null)
				{
					element.SetAttributeValue(NullAttribute, true);
				}
				else
				{
					var text = ToText(value);
					if (!IsXmlText(text))
					{
						element.SetAttributeValue(Base64Attribute, true);
						text = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
					}

					element.Value = text;
				}

				record.Add(element);
			}

			return record;
		}

		private T ToEntity(XElement record)
		{
			if (attached.TryGetValue(GetId(record), out var attachedEntity))
			{
				return attachedEntity;
			}

			T entity;
			try
			{
				entity = (T)Activator.CreateInstance(typeof(T), true);
			}
			catch (MissingMethodException)
			{
				entity = (T)FormatterServices.GetUninitializedObject(typeof(T));
			}

			foreach (var property in StoredProperties)
			{
				var element = record.Element(property.Name);
				if (element == null)
				{
					continue;
				}

				if ((bool?)element.Attribute(NullAttribute) == true)
				{
					property.SetValue(entity, null);
					continue;
				}

				var text = element.Value;
				if ((bool?)element.Attribute(Base64Attribute) == true)
				{
					text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text));
				}

				property.SetValue(entity, FromText(text, property.PropertyType));
			}

			return entity;
		}

		private static bool IsStoredType(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
				|| type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
		}

		private static bool IsXmlText(string text)
		{
			try
			{
				XmlConvert.VerifyXmlChars(text);
				return true;
			}
			catch (XmlException)
			{
				return false;
			}
		}

		private static string ToText(object value)
		{
			switch (value)
			{
				case string s: return s;
				case Enum e: return e.ToString();
				case DateTime d: return XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind);
				case DateTimeOffset d: return XmlConvert.ToString(d);
				case TimeSpan t: return XmlConvert.ToString(t);
				case double d: return XmlConvert.ToString(d);
				case float f: return XmlConvert.ToString(f);
				case bool b: return XmlConvert.ToString(b);
				case char c: return XmlConvert.ToString((int)c);
				case byte[] bytes: return Convert.ToBase64String(bytes);
				default: return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		private static object FromText(string text, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string)) return text;
			if (type.IsEnum) return Enum.Parse(type, text);
			if (type == typeof(DateTime)) return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
			if (type == typeof(DateTimeOffset)) return XmlConvert.ToDateTimeOffset(text);
			if (type == typeof(TimeSpan)) return XmlConvert.ToTimeSpan(text);
			if (type == typeof(double)) return XmlConvert.ToDouble(text);
			if (type == typeof(float)) return XmlConvert.ToSingle(text);
			if (type == typeof(bool)) return XmlConvert.ToBoolean(text);
			if (type == typeof(char)) return (char)XmlConvert.ToInt32(text);
			if (type == typeof(Guid)) return Guid.Parse(text);
			if (type == typeof(byte[])) return Convert.FromBase64String(text);
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}
}
