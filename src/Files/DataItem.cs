/*
 * Holds one node of a tree of text settings: each node has an upper-cased identifier, a string
 * value and an ordered list of children. All typed values are stored as text, and the typed
 * getters parse them back, returning a default or a fallback when parsing fails. The child helpers
 * come in three kinds. Get looks up the last child with the identifier. Set overwrites that child
 * or appends one if none exists. Add always appends, so several children can share an identifier
 * and be read back with GetChildren.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;


namespace GalaxyReimagined.Files {
	class DataItem {
		//
		// Properties
		//
		public bool IsSection {
			// A node counts as a section if it was flagged or has any child, so setting this to
			// false has no effect while children exist.
			get { return this._IsSection || this.Children.Count > 0; }
			set { this._IsSection = value; }
		}
		/// <summary>
		/// This DataItem's Identifier. Stored in all-caps and trimmed.
		/// </summary>
		public string Identifier {
			get { return this._Identifier; }
			// Null becomes empty, and " line_height " is stored as "LINE_HEIGHT"; the lookup
			// methods upper-case their argument so they can compare against this form.
			set { this._Identifier = value == null ? "" : value.Trim().ToUpperInvariant(); }
		}
		/// <summary>
		/// This DataItem's Value.
		/// </summary>
		public string Value {
			get { return this._Value; }
			// Null is stored as empty, so Value is never null and the Point and Rectangle getters
			// can call Split on it without a check.
			set { this._Value = value ?? ""; }
		}
		/// <summary>
		/// This DataItem's Value, as an integer.
		/// </summary>
		public int ValueInt {
			get {
				int value;
				// An empty or unparsable value reads as 0, which looks the same as a stored "0".
				if (!Int32.TryParse(this._Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
					return 0;
				}
				return value;
			}
			set { this._Value = value.ToString(); }
		}
		/// <summary>
		/// This DataItem's Value, as a float.
		/// </summary>
		public float ValueFloat {
			get {
				float value;
				if (!Single.TryParse(this._Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
					return 0.0f;
				}
				return value;
			}
			// Written with the invariant culture, so 1.5 becomes "1.5" on every machine and
			// matches the invariant parse in the getter.
			set { this._Value = value.ToString(CultureInfo.InvariantCulture); }
		}
		/// <summary>
		/// This DataItem's Value, as a Point.
		/// The value is split up by commas, in "x,y" format.
		/// </summary>
		public Point ValuePoint {
			get {
				string[] split = this.Value.Split(',');
				// Needs exactly two parts. "3,-4" gives (3,-4), while "3" or "3,4,5" gives (0,0).
				if (split.Length == 2 && Int32.TryParse(split[0], out int x) && Int32.TryParse(split[1], out int y)) {
					return new Point(x, y);
				}
				return new Point(0, 0);
			}
			set {
				this.Value = value.X.ToString() + "," + value.Y.ToString();
			}
		}
		/// <summary>
		/// This DataItem's Value, as a Rectangle.
		/// The value is split up by commas, in "x,y,width,height" format.
		/// </summary>
		public Rectangle ValueRectangle {
			get {
				string[] split = this.Value.Split(',');
				// Needs exactly four integer parts, such as "0,0,8,12". If there are more or fewer
				// parts, or any part fails to parse, the result is an empty rectangle.
				if (split.Length == 4 && Int32.TryParse(split[0], out int x) && Int32.TryParse(split[1], out int y) && Int32.TryParse(split[2], out int width) && Int32.TryParse(split[3], out int height)) {
					return new Rectangle(x, y, width, height);
				}
				return new Rectangle(0, 0, 0, 0);
			}
			set {
				this.Value = value.X.ToString() + "," + value.Y.ToString() + "," + value.Width.ToString() + "," + value.Height.ToString();
			}
		}
		/// <summary>
		/// This DataItem's Value, as an Enum.
		/// </summary>
		public T GetValueEnum<T> (T fallback = default(T)) where T : struct, Enum {
			object result;
			// Parsing ignores case, so "newline" matches a member named Newline; any failure
			// returns the fallback.
			if (Enum.TryParse(typeof(T), this.Value, true, out result) == false || result == null) { result = fallback; }
			return (T)result;
		}
		/// <summary>
		/// This DataItem's Value, as an Enum.
		/// </summary>
		public void SetValueEnum<T> (T value) where T : struct, Enum {
			// Stores the member name so GetValueEnum can parse it back.
			this._Value = value.ToString();
		}
		
		
		//
		// Methods
		//
		public DataItem AddChildSectionDataItem (string identifier) {
			// Always appends, even if a child with this identifier exists, so repeated calls build
			// a list of same-named sections. Both nodes are flagged so they stay sections even
			// while empty.
			DataItem newChild = new DataItem() { Identifier = identifier };
			this.Children.Add(newChild);
			this._IsSection = true;
			newChild.IsSection = true;
			return newChild;
		}
		public void AddNullChild () {
			// The added child has an empty identifier and value.
			this.Children.Add(new DataItem());
			this._IsSection = true;
		}
		public bool GetChildExists (string identifier) {
			// Upper-cases the argument to match the stored form.
			return this.Children.Any(c => c.Identifier == identifier.ToUpperInvariant());
		}
		public string GetChildValue (string identifier, string fallback="") {
			DataItem child = this.GetChild(identifier);
			if (child == null) { return fallback; }
			return child.Value;
		}
		public void SetChildValue (string identifier, string value) {
			// Reuses the last matching child, so repeated Set calls keep one child per identifier
			// instead of piling up duplicates.
			DataItem child = this.GetOrAddChild(identifier);
			child.Value = value;
		}
		public void AddChildValue (string identifier, string value) {
			// Appends unconditionally; this parent becomes a section through its child count
			// rather than through the flag.
			DataItem child = new DataItem() { Identifier = identifier };
			this.Children.Add(child);
			child.Value = value;
		}
		public int GetChildValueInt (string identifier, int fallback=0) {
			DataItem child = this.GetChild(identifier);
			if (child == null) { return fallback; }
			// A missing child and an unparsable value both return the caller's fallback, whereas
			// ValueInt would return 0.
			if (!Int32.TryParse(child.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result)) {
				return fallback;
			}
			return result;
		}
		public void SetChildValueInt (string identifier, int value) {
			DataItem child = this.GetOrAddChild(identifier);
			child.ValueInt = value;
		}
		public void AddChildValueInt (string identifier, int value) {
			DataItem child = new DataItem() { Identifier = identifier };
			this.Children.Add(child);
			child.ValueInt = value;
		}
		public float GetChildValueFloat (string identifier, float fallback=0) {
			DataItem child = this.GetChild(identifier);
			if (child == null) { return fallback; }
			if (!Single.TryParse(child.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result)) {
				return fallback;
			}
			return result;
		}
		public void SetChildValueFloat (string identifier, float value) {
			DataItem child = this.GetOrAddChild(identifier);
			child.ValueFloat = value;
		}
		public void AddChildValueFloat (string identifier, float value) {
			DataItem child = new DataItem() { Identifier = identifier };
			this.Children.Add(child);
			child.ValueFloat = value;
		}
		public Point GetChildValuePoint (string identifier, Point? fallback=null) {
			// Optional struct parameters must be nullable here, so a null fallback means (0,0).
			Point result = fallback ?? new Point(0, 0);
			DataItem child = this.GetChild(identifier);
			if (child == null) { return result; }
			string[] split = child.Value.Split(',');
			if (split.Length == 2 && Int32.TryParse(split[0], out int x) && Int32.TryParse(split[1], out int y)) {
				return new Point(x, y);
			}
			return result;
		}
		public void SetChildValuePoint (string identifier, Point value) {
			DataItem child = this.GetOrAddChild(identifier);
			child.ValuePoint = value;
		}
		public void AddChildValuePoint (string identifier, Point value) {
			DataItem child = new DataItem() { Identifier = identifier };
			this.Children.Add(child);
			child.ValuePoint = value;
		}
		public Rectangle GetChildValueRectangle (string identifier, Rectangle? fallback=null) {
			// A null fallback means an empty rectangle, as in the Point variant.
			Rectangle result = fallback ?? new Rectangle(0, 0, 0, 0);
			DataItem child = this.GetChild(identifier);
			if (child == null) { return result; }
			string[] split = child.Value.Split(',');
			if (split.Length == 4 && Int32.TryParse(split[0], out int x) && Int32.TryParse(split[1], out int y) && Int32.TryParse(split[2], out int width) && Int32.TryParse(split[3], out int height)) {
				return new Rectangle(x, y, width, height);
			}
			return result;
		}
		public void SetChildValueRectangle (string identifier, Rectangle value) {
			DataItem child = this.GetOrAddChild(identifier);
			child.ValueRectangle = value;
		}
		public void AddChildValueRectangle (string identifier, Rectangle value) {
			DataItem child = new DataItem() { Identifier = identifier };
			this.Children.Add(child);
			child.ValueRectangle = value;
		}
		public T GetChildValueEnum<T> (string identifier, T fallback = default(T)) where T : struct, Enum {
			DataItem item = this.GetChild(identifier);
			if (item == null) { return fallback; }
			// Returns the fallback both when the child is missing and when its value does not
			// parse.
			return item.GetValueEnum<T>(fallback);
		}
		public void SetChildValueEnum<T> (string identifier, T value) where T : struct, Enum {
			DataItem child = this.GetOrAddChild(identifier);
			child.SetValueEnum<T>(value);
		}
		public void AddChildValueEnum<T> (string identifier, T value) where T : struct, Enum {
			DataItem child = new DataItem() { Identifier = identifier };
			this.Children.Add(child);
			child.SetValueEnum<T>(value);
		}
		/// <summary>
		/// Get the last child DataItem with said identifier, or null if it does not exist.
		/// </summary>
		public DataItem GetChild (string identifier) {
			// Taking the last match means the most recently added duplicate wins. With "PADDING"
			// children "1" then "2", this returns the "2" child.
			return this.Children.LastOrDefault(c => c.Identifier == identifier.ToUpperInvariant());
		}
		/// <summary>
		/// Get the last child DataItem with said identifier, or add it in if it does not exist.
		/// </summary>
		public DataItem GetOrAddChild (string identifier) {
			DataItem child = this.GetChild(identifier);
			if (child == null) {
				child = new DataItem() { Identifier = identifier };
				this.Children.Add(child);
				this._IsSection = true;
			}
			return child;
		}
		/// <summary>
		/// Get all child DataItems with a specific identifier.
		/// </summary>
		public IEnumerable<DataItem> GetChildren (string identifier) {
			// The query is lazy: it runs only when enumerated, yields matches in insertion order,
			// and sees any children added before that point.
			return this.Children.Where(c => c.Identifier == identifier.ToUpperInvariant());
		}
		
		
		//
		// Field
		//
		// The Children who are parented under this DataItem.
		public readonly List<DataItem> Children = new List<DataItem>();
		
		
		//
		// Private Fields
		//
		// Whether this DataItem was explicitly marked as a section.
		private bool _IsSection;
		// The Identifier and Value pair for this DataItem.
		private string _Identifier = "";
		/// <summary>
		/// Both strings start empty so they are never null, even before the setters run.
		/// </summary>
		private string _Value = "";
	}
}
