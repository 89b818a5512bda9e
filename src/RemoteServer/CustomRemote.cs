/*
 * Loads a remote definition from an XML file, turning its Actions section into named chains of
 * action references and its Layout section into a tree of controls, then runs the Actions
 * section's own references once. At run time a named action pushes a variable scope, binds its
 * extras as variables and runs each reference in order. "#set" is handled here: it stores a
 * variable or, for a dotted "id.property" name, sends a one-control update through StateChanged.
 * Other references go to Host with their "$name" tokens expanded. OnActivated and OnDeactivated
 * run configured actions and start or stop a timer that runs the update action each period.
 */
namespace RemoteServer
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Reflection;
	using System.ComponentModel;
	using System.IO;
	using System.Xml;
	using System.Timers;
	using System.Drawing;
	using System.Drawing.Imaging;
	using RemoteServer.Extensibility;
	using NLog;
	/// <summary>
	/// Holds one parsed remote; Load must be called after construction, and any reference other
	/// than "#set" runs only once Host is set.
	/// </summary>
	public class CustomRemote : IRemote
	{
		private string[] reserved = new string[] { "#set" };
		/// <summary>
		/// Raised by Update with a layout that holds one changed control.
		/// </summary>
		public event RemoteStateChangedDelegate StateChanged;

		private RemoteAttribute attribute;
		private rLayout layout;
		/// <summary>
		/// Every control built by LoadGridControl, keyed by ID, with the first control per ID kept;
		/// Update refuses IDs that are not in it.
		/// </summary>
		private Dictionary<string, rControl> controls;
		/// <summary>
		/// Maps an action name, lower-cased at load, to its ordered references; OnAction
		/// lower-cases the requested name before the lookup.
		/// </summary>
		private Dictionary<string, rAction[]> actions;
		/// <summary>
		/// Names of actions not marked Public="false"; LoadLayout copies them into the layout's
		/// action list.
		/// </summary>
		private List<string> publicActions;
		/// <summary>
		/// Direct ActionRef children of the Actions element, run once at the end of LoadFile.
		/// </summary>
		private rAction[] initActions;
		private Timer updateTimer;

		private Variables variables;

		private string path;
		private string dir;
		/// <summary>
		/// Counter for generated control IDs; it is never reset, so the first two controls without
		/// an ID become "c0" and "c1".
		/// </summary>
		private int index;

		private string onActivated;
		private string onDeactivated;
		private string onUpdate;

		/// <summary>
		/// Timer period in milliseconds; -1 means OnActivated starts no timer.
		/// </summary>
		private int updateInterval = -1;
		
		public string Path { get { return this.path; } }
		public RemoteAttribute Attribute { get { return this.attribute; } }
		public IRemoteHost Host { get; set; }
		public string ID { get; set; }
		
		/// <summary>
		/// Only records the path and binds __file__, __dir__ and __name__ as global variables;
		/// parsing waits for Load. For a file "tv.xml", __name__ is "tv" and __dir__ is its folder.
		/// A failure here is logged, not thrown.
		/// </summary>
		public CustomRemote(string path)
		{
			try
			{
				this.path = path;
				this.dir = new FileInfo(path).Directory.FullName;
				this.variables = new Variables();
				this.variables.Global("__file__", path);
				this.variables.Global("__dir__", this.dir);
				this.variables.Global("__name__", System.IO.Path.GetFileNameWithoutExtension(path));
			}
			catch (Exception e)
			{
				logger.ErrorException("Could not load custom remote: " + path, e);
			}
		}
		
		/// <summary>
		/// Returns false instead of throwing when the file cannot be read or parsed, or when an
		/// init reference throws.
		/// </summary>
		public bool Load()
		{
			try
			{
				LoadFile(path);
				return true;
			}
			catch (Exception e)
			{
				logger.ErrorException("Could not load custom remote: " + path, e);
				return false;
			}
		}
		
		private void LoadFile(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			
			XmlElement xRemote = doc.DocumentElement;
			// The root name only has to contain "remote" in any case, so both "Remote" and
			// "CustomRemote" pass.
			if (!xRemote.Name.ToLower().Contains("remote"))
			{
				throw new InvalidOperationException("Invalid document element.");
			}
			this.LoadRemote(xRemote);
			
			// Init references run after the whole layout is built, so a "#set" here can already
			// update a control by "id.property".
			foreach (rAction action in this.initActions)
			{
				this.OnAction(action);
			}
		}
		
		private void LoadRemote(XmlElement xRemote)
		{
			// A relative icon path is resolved against the remote's folder; an empty attribute
			// becomes null rather than the folder itself.
			string icon = xRemote.GetAttribute("Icon");
			if (!string.IsNullOrEmpty(icon))
			{
				icon = System.IO.Path.Combine(this.dir, icon);
			}
			else
			{
				icon = null;
			}
			string hidden = xRemote.GetAttribute("Hidden");
			bool isHidden = false;
			// GetAttribute gives an empty string for a missing attribute, so anything but "true"
			// in any case leaves the remote visible.
			if (hidden.ToLower() == "true")
			{
				isHidden = true;
			}
			this.attribute = new RemoteAttribute(xRemote.GetAttribute("Name"), xRemote.GetAttribute("Description"), xRemote.GetAttribute("Author"), icon);
			this.attribute.Hidden = isHidden;
			// Actions must load before the layout because LoadLayout reads publicActions.
			XmlElement xActions = this.TryGetElement(xRemote, "Actions");
			this.LoadActions(xActions);
			XmlElement xLayout = this.TryGetElement(xRemote, "Layout");
			this.layout = this.LoadLayout(xLayout);
		}
		
		private void LoadActions(XmlElement xActions)
		{
			// Every collection is replaced, so a second load starts fresh instead of merging with
			// the first.
			this.actions = new Dictionary<string, rAction[]>();
			this.publicActions = new List<string>();
			this.initActions = new rAction[] { };
			if (xActions != null)
			{
				this.initActions = this.LoadActionRefs(xActions);
				// GetElementsByTagName matches Action elements at any depth below Actions. Names
				// are lower-cased, so "Play" and "play" count as duplicates and the first one
				// wins.
				foreach (XmlElement xAction in xActions.GetElementsByTagName("Action"))
				{
					string name = xAction.GetAttribute("Name").ToLower();
					if (this.actions.ContainsKey(name))
					{
						this.Error("Ignoring duplicate action: " + name);
						continue;
					}
					// A declared action may not be named "set" in any case.
					if (name.ToLower() == "set")
					{
						this.Error("Ignoring reserved action name: " + name);
						continue;
					}
					this.actions.Add(name, this.LoadActionRefs(xAction));
					// An action is public unless the attribute reads "false" in any case; a
					// missing attribute counts as public.
					if (xAction.GetAttribute("Public").ToLower() != "false")
					{
						this.publicActions.Add(name);
					}
				}
			}
		}
		
		/// <summary>
		/// Collects only direct child elements named exactly "ActionRef", in document order, which
		/// is the order OnAction runs them.
		/// </summary>
		private rAction[] LoadActionRefs(XmlElement xParent)
		{
			List<rAction> actions = new List<rAction>();
			foreach (XmlNode node in xParent.ChildNodes)
			{
				if ((node is XmlElement) && node.Name == "ActionRef")
				{
					XmlElement xAction = (XmlElement)node;
					rAction action = new rAction ()
					{
						Name = this.GetString(xAction.GetAttribute("Name")),
						Target = this.GetString(xAction.GetAttribute("Target")),
						Extras = new rExtras()
					};
					
					// A reference without a Name is skipped with a warning; Target may stay null.
					if (string.IsNullOrEmpty(action.Name))
					{
						this.Error("Missing action ref name.");
						continue;
					}
					
					// The Extra attribute is put first, then each Extra element found at any depth
					// below the reference, by its Name; Put's result is assigned back each time.
					if(xAction.HasAttribute("Extra"))
					{
						action = action.Put(xAction.GetAttribute("Extra"));	
					}
					
					foreach (XmlElement xExtra in xAction.GetElementsByTagName("Extra"))
					{
						action = action.Put(xExtra.GetAttribute("Name"),xExtra.InnerText);
					}
					actions.Add(action);
				}
			}
			return actions.ToArray();
		}

		/// <summary>
		/// Resets the control registry, then reads layout-wide settings and builds the root grid
		/// from the Layout's children. Without a Layout element, the returned layout has only its
		/// default values and no root control.
		/// </summary>
		private rLayout LoadLayout(XmlElement xLayout)
		{
			this.controls = new Dictionary<string, rControl>();
			rLayout layout = new rLayout();
			if (xLayout != null)
			{
				layout.Orientation = this.GetOrientation(xLayout.GetAttribute("Orientation"));
				// NoScroll is set only when the attribute is present; otherwise the layout keeps
				// its own default.
				if (!string.IsNullOrEmpty(xLayout.GetAttribute("NoScroll")))
				{
					layout.NoScroll = xLayout.GetAttribute("NoScroll").ToLower() == "true";
				}
				
				layout.Light = this.GetTheme(xLayout.GetAttribute("Light"));
				layout.Dark = this.GetTheme(xLayout.GetAttribute("Dark"));
				layout.Color = this.GetString(xLayout.GetAttribute("Color"));
				layout.LightColor = this.GetString(xLayout.GetAttribute("LightColor"));
				layout.DarkColor = this.GetString(xLayout.GetAttribute("DarkColor"));

				layout.OnLaunch = this.GetString(xLayout.GetAttribute("OnLaunch"));
				layout.OnVolumeUp = this.GetString(xLayout.GetAttribute("OnVolumeUp"));
				layout.OnVolumeDown = this.GetString(xLayout.GetAttribute("OnVolumeDown"));
				layout.OnPause = this.GetString(xLayout.GetAttribute("OnPause"));
				layout.OnResume = this.GetString(xLayout.GetAttribute("OnResume"));

				this.onActivated = this.GetString(xLayout.GetAttribute("OnActivated"));
				this.onDeactivated = this.GetString(xLayout.GetAttribute("OnDeactivated"));
				this.onUpdate = this.GetString(xLayout.GetAttribute("OnUpdate"));
				string sUpdateInterval = this.GetString(xLayout.GetAttribute("UpdateInterval"));
				// TryParse writes 0 on failure, so the reset to -1 keeps the timer off; an empty
				// or non-numeric value also gives -1, while "500" gives a 500 ms period.
				if (!string.IsNullOrEmpty(sUpdateInterval))
				{
					if (!int.TryParse(sUpdateInterval, out updateInterval))
					{
						updateInterval = -1;
					}
				}
				else
				{
					updateInterval = -1;
				}

				layout.Default = new rControl ()
				{
					Type = rControlType.Grid,
					Scroll = this.GetScroll(xLayout.GetAttribute("Scroll")),
					Children = this.LoadGridChildren(xLayout)
				};
								
				// The root grid scrolls vertically unless its Scroll attribute names another mode.
				if (!layout.Default.Scroll.HasValue)
				{
					layout.Default.Scroll = rScroll.Vertical;
				}
				
				layout.Actions = new List<rAction> ();
				foreach (string action in this.publicActions)
				{
					layout.Actions.Add(action);
				}
			}
			return layout;
		}

		/// <summary>
		/// Turns every child element, whatever its name, into a control. It returns null rather
		/// than an empty array when there are none, which LoadGridControl checks before adding.
		/// </summary>
		private rControl[] LoadGridChildren(XmlElement xParent)
		{
			List<rControl> children = new List<rControl>();
			foreach (XmlNode node in xParent.ChildNodes)
			{
				if (node is XmlElement)
				{
					XmlElement element = node as XmlElement;
					children.Add(this.LoadGridControl(element));
				}
			}
			
			if (children.Count > 0)
			{
				return children.ToArray();
			}
			return null;
		}
		
		/// <summary>
		/// Builds one control from its element, in this order: type, common attributes, children by
		/// type, an image or a built-in icon, and event names. Then it registers the control by ID.
		/// </summary>
		private rControl LoadGridControl(XmlElement xControl)
		{
			rControl control = new rControl();
			string id = xControl.GetAttribute("ID");
			if (!string.IsNullOrEmpty(id))
			{
				control.ID = id;
			}
			else
			{
				control.ID = "c" + (index++);
			}
			string type = "";
			// A generic Control element takes its type from its Type attribute; any other
			// element's own name is the type, so <Button/> and <Control Type="button"/> give the
			// same result.
			if (xControl.Name.ToLower() == "control")
			{
				type = xControl.GetAttribute("Type");
			}
			else
			{
				type = xControl.Name;
			}
			
			switch (type.ToLower())
			{
					case "button":
						control.Type = rControlType.Button;
						break;
					case "label":
						control.Type = rControlType.Label;
						break;
					case "toggle":
						control.Type = rControlType.Toggle;
						break;
					case "slider":
						control.Type = rControlType.Slider;
						break;
					case "textbox":
						control.Type = rControlType.TextBox;
						break;
					case "list":
						control.Type = rControlType.List;
						break;
					case "touch":
						control.Type = rControlType.Touch;
						break;
					case "grid":
						control.Type = rControlType.Grid;
						break;
					case "row":
						control.Type = rControlType.Row;
						break;
					case "tabs":
						control.Type = rControlType.Tabs;
						break;
					case "space":
						control.Type = rControlType.Space;
						break;
					// Names not listed here, including an empty Type, become Custom.
					default:
						control.Type = rControlType.Custom;
						break;
			}
			
			// "wrap" maps to weight 0; any other text must parse as a signed byte (-128 to 127),
			// or the weight stays null.
			control.Weight = this.GetWeightByte(xControl.GetAttribute("Weight"));
			control.Text = this.GetString(xControl.GetAttribute("Text"));
			control.Progress = this.GetInt(xControl.GetAttribute("Progress"));
			control.ProgressMax = this.GetInt(xControl.GetAttribute("ProgressMax"));
			control.Checked = this.GetBool(xControl.GetAttribute("Checked"));
			control.TextAlign = this.GetAlignment(xControl.GetAttribute("TextAlign"));
			control.MultiLine = this.GetBool(xControl.GetAttribute("MultiLine"));
			control.Visibility = this.GetVisibility(xControl.GetAttribute("Visibility"));
			control.Scroll = this.GetScroll(xControl.GetAttribute("Scroll"));

			control.Light = GetTheme(xControl.GetAttribute("Light"));
			control.Dark = this.GetTheme(xControl.GetAttribute("Dark"));
			control.Color = this.GetString(xControl.GetAttribute("Color"));
			control.LightColor = this.GetString(xControl.GetAttribute("LightColor"));
			control.DarkColor = this.GetString(xControl.GetAttribute("DarkColor"));
			
			List<rControl> children = new List<rControl>();
			// Only lists, grids, rows and tabs get children; every other type gets an empty array
			// rather than null.
			switch (control.Type)
			{
				case rControlType.List:
					// Item elements are found at any depth, and each becomes a ListItem that holds
					// only its inner text.
					XmlNodeList items = xControl.GetElementsByTagName("Item");
					foreach (XmlElement item in items)
					{
						rControl listControl = new rControl();
						listControl.Type = rControlType.ListItem;
						listControl.Text = item.InnerText;
						children.Add(listControl);
					}
					break;
				case rControlType.Grid:
				case rControlType.Row:
				case rControlType.Tabs:
					rControl[] gridChildren = this.LoadGridChildren(xControl);
					if (gridChildren != null)
					{
						children.AddRange(gridChildren);
					}
					break;
			}
			control.Children = children.ToArray();
			// Icon is first tried as an image file beside the remote. If none loads, it is matched
			// against rIcon's field names, and -1 means no match, so Icon stays unset.
			byte[] image = this.GetImage(xControl.GetAttribute("Icon"));
			if (image != null)
			{
				control.Image = image;
			}
			else
			{
				sbyte icon = this.GetIcon(xControl.GetAttribute("Icon"));
				if (icon > -1)
				{
					control.Icon = icon;
				}
			}

			// Event attributes are copied as text, with empty ones as null.
			control.OnClick = this.GetString(xControl.GetAttribute("OnClick"));
			control.OnItem = this.GetString(xControl.GetAttribute("OnItem"));
			control.OnLong = this.GetString(xControl.GetAttribute("OnLong"));
			control.OnProgress = this.GetString(xControl.GetAttribute("OnProgress"));
			control.OnStart = this.GetString(xControl.GetAttribute("OnStart"));
			control.OnStop = this.GetString(xControl.GetAttribute("OnStop"));
			control.OnChange = this.GetString(xControl.GetAttribute("OnChange"));
			control.OnDone = this.GetString(xControl.GetAttribute("OnDone"));
			control.OnUp = this.GetString(xControl.GetAttribute("OnUp"));
			control.OnDown = this.GetString(xControl.GetAttribute("OnDown"));
			control.OnTap = this.GetString(xControl.GetAttribute("OnTap"));
			control.OnDoubleTap = this.GetString(xControl.GetAttribute("OnDoubleTap"));
			control.OnHold = this.GetString(xControl.GetAttribute("OnHold"));
			control.OnFlick = this.GetString(xControl.GetAttribute("OnFlick"));
			control.OnTouchStart = this.GetString(xControl.GetAttribute("OnTouchStart"));
			control.OnTouchDelta = this.GetString(xControl.GetAttribute("OnTouchDelta"));
			control.OnTouchAbs = this.GetString(xControl.GetAttribute("OnTouchAbs"));
			control.OnTouchEnd = this.GetString(xControl.GetAttribute("OnTouchEnd"));

			// Only the first control with a given ID is registered; a later duplicate is still
			// placed in the tree, but Update cannot reach it.
			if (!controls.ContainsKey(control.ID))
			{
				controls.Add(control.ID, control);
			}
			return control;
		}

		/// <summary>
		/// Parses "key:value" pairs separated by ';', so "normal:#222; focus:#444" sets Normal and
		/// Focus. A pair with an unknown key, or that does not split into exactly two parts on ':',
		/// is dropped; an empty value gives null.
		/// </summary>
		private rTheme GetTheme(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			rTheme theme = new rTheme();
			string[] lines = value.Split(';');
			foreach (string line in lines)
			{
				string[] parts = line.Split(':');
				if (parts.Length == 2)
				{
					string key = parts[0].Trim();
					value = parts[1].Trim();
					if (key.EqualsIgnoreCase("normal"))
					{
						theme.Normal = value;
					}
					else if (key.EqualsIgnoreCase("focus"))
					{
						theme.Focus = value;
					}
					else if (key.EqualsIgnoreCase("active"))
					{
						theme.Active = value;
					}
					else if (key.EqualsIgnoreCase("color"))
					{
						theme.Color = value;
					}
				}
			}
			return theme;
		}

		public rLayout GetLayout()
		{
			return this.layout;
		}
				
		/// <summary>
		/// Returns null; this class reports changes through StateChanged from Update.
		/// </summary>
		public rLayout GetState()
		{
			return null;
		}

		/// <summary>
		/// Runs a declared action by name in any case, inside its own variable scope, which the
		/// using block pops even on an exception. Extras are bound before the references run, so
		/// the references can read them as $0, $1 or $key.
		/// </summary>
		public object OnAction(string actionName, rExtras extras)
		{
			string action = actionName.ToLower();
			if (this.actions.ContainsKey(action))
			{
				using (VariablesContext ctx = new VariablesContext(this.variables))
				{
					this.SetVariablesFromExtras(extras);
					
					object res = null;
					foreach (rAction reference in this.actions[action])
					{
						object ares = this.OnAction(reference);
						// The result is the last non-null reference result: results "a", null, "b"
						// give "b", and "a", null give "a".
						if (res == null || ares != null)
						{
							res = ares;
						}
					}
					return res;
				}
			}
			else
			{
				// An unknown name is logged and yields null, the same as an action whose
				// references all return null.
				logger.Warn("Could not find action: " + action);
			}	
			return null;		
		}

		/// <summary>
		/// Runs the activation action first, then starts the update timer if UpdateInterval was
		/// set; Elapsed calls OnUpdateTimer each period.
		/// </summary>
		public void OnActivated()
		{
			if (!string.IsNullOrEmpty(this.onActivated))
			{
				this.OnAction(this.onActivated, rExtras.Empty);
			}
			if (updateInterval > -1)
			{
				updateTimer = new Timer(updateInterval);
				updateTimer.Elapsed += this.OnUpdateTimer;
				updateTimer.Start();
			}
		}
		
		public void OnDeactivated()
		{
			// The timer is torn down before the deactivation action runs, and clearing the field
			// lets the next OnActivated create a fresh one.
			if (updateTimer != null)
			{
				updateTimer.Stop();
				updateTimer.Elapsed -= this.OnUpdateTimer;
				updateTimer.Dispose();
				updateTimer = null;
			}
			if (!string.IsNullOrEmpty(this.onDeactivated))
			{
				this.OnAction(this.onDeactivated, rExtras.Empty);
			}
		}

		/// <summary>
		/// Runs one reference. For "#set", Target names the variable, or a control as
		/// "id.property", and the first extra, with variables expanded, is the value; so Target
		/// "vol" with extra "$0" copies $0 into $vol.
		/// </summary>
		private object OnAction(rAction action)
		{
			string name = action.Name.ToLower();
			switch (name)
			{
				case "#set":
					string varName = action.Target;
					string varValue = this.ExpandVariables(action.Extras.GetStr(0, ""));
					this.SetVariable(varName, varValue);
					return null;
			}
			if (this.Host == null)
			{
				// The init chain runs inside Load, before a host is set: only "#set" can run there.
				this.Error("No host yet to run action: " + action.Name);
				return null;
			}
			// Host gets a copy with expanded extras, so the stored reference keeps its "$name"
			// text for later runs. A non-null result is stored as $res for the references that
			// follow.
			object res = this.Host.RunAction(this, this.ExpandExtras(action));
			if (res != null)
			{
				this.SetVariable("res", res);
			}
			return res;
		}

		/// <summary>
		/// Builds a fresh control that carries only the ID and the one changed property, wraps it
		/// in a layout's Controls list and raises StateChanged. The registered control is not
		/// modified, and an unknown property still sends the bare ID.
		/// </summary>
		private void Update(string id, string property, object value)
		{
			if (!controls.ContainsKey(id))
			{
				logger.Warn("Could not find control: " + id);
				return;
			}
			rControl control = new rControl();
			control.ID = id;
			try
			{
				switch (property.ToLower())
				{
					case "text":
						control.Text = (string)Convert.ChangeType(value, typeof(string));
						break;
					case "checked":
						control.Checked = (bool)Convert.ChangeType(value, typeof(bool));
						break;
					case "progress":
						control.Progress = (int)Convert.ChangeType(value, typeof(int));
						break;
					case "items":
						List<rControl> items = new List<rControl>();
						string str = (string)Convert.ChangeType(value, typeof(string));
						// "items" takes one '|'-separated string: "a|b|c" becomes three list
						// items, and an empty string becomes one empty item.
						string[] parts = str.Split('|');
						foreach (string part in parts)
						{
							items.Add(new rControl()
							{
								Type = rControlType.ListItem,
								Text = part
							});
						}
						control.Children = items.ToArray();
						break;
				}
			}
			catch (Exception e)
			{
				logger.WarnException("Could not change control property: " + property, e);
				return;
			}

			rLayout layout = new rLayout();
			layout.Controls = new List<rControl>();
			layout.Controls.Add(control);
			
			// The handler is copied first, so the null check and the call see the same delegate.
			var handler = this.StateChanged;
			if (handler != null)
			{
				handler(this, layout);
			}
		}
		
		/// <summary>
		/// The timer callback runs the update action with no extras, once each period while the
		/// remote is active.
		/// </summary>
		void OnUpdateTimer(object sender, ElapsedEventArgs e)
		{
			if (!string.IsNullOrEmpty(onUpdate))
			{
				this.OnAction(onUpdate, rExtras.Empty);
			}
		}

		/// <summary>
		/// A name with a dot targets a control: "vol.text" becomes Update("vol", "text", value),
		/// and parts after the second are ignored. A plain name goes to variables.Set.
		/// </summary>
		private void SetVariable(string name, object value)
		{
			if (name.Contains("."))
			{
				string[] parts = name.Split('.');
				logger.Trace("Update variable: " + name + " = " + value.ToString());
				this.Update(parts[0], parts[1], value);
			}
			else
			{
				CustomRemote.logger.Trace("Setting Variable: " + name + " = " + value.ToString());
				this.variables.Set(name, value);
			}
		}

		/// <summary>
		/// Replaces "$name" tokens, ignoring case, with the values of the variables returned by
		/// Peek; with vol set to 5, "Level $vol" becomes "Level 5".
		/// </summary>
		private string ExpandVariables(string value)
		{
			bool found = true;
			while (found)
			{
				found = false;
				// Names are tried longest first so that "$ab" is replaced before "$a" can eat its
				// prefix. The loop repeats until a full pass finds nothing, so values that contain
				// further "$name" tokens expand too; a value containing its own token is put in
				// once, as its token would come back with every pass.
				foreach (KeyValuePair<string, object> kv in variables.Peek().OrderByDescending(e => e.Key.Length))
				{
					string name = "$" + kv.Key;
					if (value.ContainsIgnoreCase(name))
					{
						string replacement = kv.Value.ToString();
						found = found || !replacement.ContainsIgnoreCase(name);
						value = value.ReplaceIgnoreCase(name, replacement);
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Copies the name, the target and every extra with its value expanded, leaving the
		/// original reference untouched.
		/// </summary>
		private rAction ExpandExtras(rAction action)
		{
			rAction ret = new rAction(action.Name);
			ret.Target = action.Target;
			foreach (rExtra extra in action.Extras)
			{
				ret = ret.Put(extra.Key, this.ExpandVariables(extra.Value));
			}
			return ret;
		}

		/// <summary>
		/// Binds each extra by position and by key: extras vol=5 and an unkeyed "x" give $0 = 5,
		/// $vol = 5 and $1 = x. Values are expanded first, and a dotted key updates a control
		/// instead.
		/// </summary>
		private void SetVariablesFromExtras(rExtras extras)
		{
			if (extras != null)
			{
				int index = 0;
				foreach (rExtra extra in extras)
				{
					string value = this.ExpandVariables(extra.Value);
					this.SetVariable(index.ToString(), value);
					if (!string.IsNullOrEmpty(extra.Key))
					{
						this.SetVariable(extra.Key, value);
					}
					index++;
				}
			}
		}
				
		public void OnPollStatus()
		{
		}
		
		/// <summary>
		/// Returns image bytes for a file beside the remote, or null for an empty name, a missing
		/// file or any load error, so the caller can fall back to an icon name.
		/// </summary>
		private byte[] GetImage(string file)
		{
			try
			{
				file = this.GetFile(file);
				if (file == null)
				{
					return null;
				}
				if (!File.Exists(file))
				{
					return null;
				}
				using (Image image = Image.FromFile(file))
				{
					return Utility.ImageToByteArray(image);
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Resolves a name against the remote's folder; Path.Combine keeps an absolute name as it
		/// is.
		/// </summary>
		private string GetFile(string name)
		{
			string dir = new FileInfo(path).Directory.FullName;
			if (!string.IsNullOrEmpty(name))
			{
				return System.IO.Path.Combine(dir, name);
			}
			return null;
		}
		
		/// <summary>
		/// Matches the name against rIcon's public fields in any case and returns the matched
		/// field's value, or -1 for no match. The unboxing cast needs the matched field to hold an
		/// sbyte.
		/// </summary>
		private sbyte GetIcon(string name)
		{
			Type t = typeof(rIcon);
			FieldInfo[] fiArray = t.GetFields();
			foreach (FieldInfo fi in fiArray)
			{
				if (fi.Name.ToLower() == name.ToLower())
				{
					return (sbyte)fi.GetValue(null);
				}
			}
			return -1;			
		}
		
		/// <summary>
		/// These parse helpers return null for text that does not parse, so unset attributes stay
		/// null.
		/// </summary>
		private int? GetInt(string s)
		{
			int i;
			if (int.TryParse(s, out i))
			{
				return i;
			}
			return null;
		}

		private byte? GetByte(string s)
		{
			byte i;
			if (byte.TryParse(s, out i))
			{
				return i;
			}
			return null;
		}

		private sbyte? GetSByte(string s)
		{
			sbyte i;
			if (sbyte.TryParse(s, out i))
			{
				return i;
			}
			return null;
		}

		/// <summary>
		/// "fill" gives -1 and "wrap" gives -2; any other text is parsed as a signed byte.
		/// </summary>
		private sbyte? GetSizeByte(string size)
		{
			switch (size.ToLower())
			{
				case "fill":
					return (sbyte)-1;
				case "wrap":
					return (sbyte)-2;
			}
			return this.GetSByte(size);
		}

		private sbyte? GetAlignment(string s)
		{
			switch (s.ToLower())
			{
				case "left":
					return rTextAlign.Left;
				case "center":
					return rTextAlign.Center;
				case "right":
					return rTextAlign.Right;
			}
			return null;
		}

		private sbyte? GetWeightByte(string w)
		{
			switch (w.ToLower())
			{
				case "wrap":
					return (sbyte)0;
			}
			return this.GetSByte(w);
		}

		/// <summary>
		/// Uses the same mapping as GetSizeByte, but over the full int range.
		/// </summary>
		private int? GetSizeInt(string size)
		{
			switch (size.ToLower())
			{
				case "fill":
					return -1;
				case "wrap":
					return -2;
			}
			return this.GetInt(size);
		}

		/// <summary>
		/// "stretch" also maps to None; unknown text gives null, so the caller can apply a default,
		/// as LoadLayout does.
		/// </summary>
		private sbyte? GetScroll(string value)
		{
			switch (value.ToLower())
			{
					case "horizontal":
						return rScroll.Horizontal;
					case "vertical":
						return rScroll.Vertical;
					case "none":
						return rScroll.None;
					case "stretch":
						return rScroll.None;
					case "both":
						return rScroll.Both;
			}
			return null;
		}
		
		/// <summary>
		/// Only "true" and "false" count, in any case; "1" or "yes" give null.
		/// </summary>
		private bool? GetBool(string value)
		{
			switch (value.ToLower())
			{
				case "true":
					return true;
				case "false":
					return false;
			}
			return null;
		}

		private sbyte? GetOrientation(string value)
		{
			switch (value.ToLower())
			{
				case "landscape":
					return rOrientation.Landscape;
				case "portrait":
					return rOrientation.Portrait;
			}
			return null;
		}
		
		private sbyte? GetVisibility(string value)
		{
			switch (value.ToLower())
			{
				case "visible":
					return rVisiblity.Visible;
				case "invisible":
					return rVisiblity.Invisible;
				case "gone":
					return rVisiblity.Gone;
				
			}
			return null;
		}
		
		/// <summary>
		/// Turns the empty string that GetAttribute returns for a missing attribute into null.
		/// </summary>
		private string GetString(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			return value;
		}
		
		/// <summary>
		/// Returns the first element with that tag at any depth, in document order, or null.
		/// </summary>
		private XmlElement TryGetElement(XmlElement root, string tagName)
		{
			XmlNodeList list = root.GetElementsByTagName(tagName);
			if (list.Count == 0)
			{
				return null;
			}
			return (XmlElement)list[0];
		}
		
		/// <summary>
		/// Problems in the remote file are logged as warnings tagged with its path, and loading
		/// goes on.
		/// </summary>
		private void Error(string message)
		{
			logger.Warn("Error in custom remote: " + path + ": " + message);
		}

		static Logger logger = LogManager.GetCurrentClassLogger ();
	}
}
