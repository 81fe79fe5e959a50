/*
 * Reads a custom configuration section and starts the web application from it. Initalize fetches
 * the section, turns on ChartSupport and JQuerySupport in Settings when their attributes are true,
 * then resolves each listed form's type name and passes the resolved types to
 * Page.CreateApplication. MainForms is the keyed element collection behind the section's form
 * list, and MainForm holds one type name.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using PokeIn;
using VisualJS;
namespace VisualJS.Kernel
{
	public class SettingsFactory: ConfigurationSection
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]public static void Initalize()
		{
			// The as-cast gives null when the section is absent or of another type, and then
			// nothing is configured.
			SettingsFactory section=ConfigurationManager.GetSection(z.ResourceStrings.awr(16490)) as SettingsFactory;
			if (section!=null)
			{
				// Flags are only ever set to true here, so a false attribute leaves any earlier
				// true value in place.
				if (section.ChartSupport)
				{
					Settings.ChartSupport=true;
				}
				if (section.JQuerySupport)
				{
					Settings.JQuerySupport=true;
				}
				if (section.MainForms!=null && section.MainForms.Count>0)
				{
					List<Type> types=new List<Type>();
					foreach (MainForm mainForm in section.MainForms)
					{
						if (mainForm.StrongName!="")
						{
							// Type.GetType returns null for a name it cannot resolve, and such
							// entries are silently dropped.
							Type type=Type.GetType(mainForm.StrongName);
							if (type!=null)
							{
								types.Add(type);
							}
						}
					}
					// One type goes to the single-type overload; zero or several go as an array,
					// so an entirely unresolvable list still calls CreateApplication with an empty
					// array.
					if (types.Count==1)
					{
						Page.CreateApplication(types[0]);
					}
					else
					{
						Page.CreateApplication(types.ToArray());
					}
				}
			}
		}
		[ConfigurationCollection(typeof(MainForms),AddItemName="add",RemoveItemName="remove")][ConfigurationProperty("MainForms",IsRequired=true)]
		public MainForms MainForms
		{ 
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]get
			{
				return ((MainForms)(base[z.ResourceStrings.awr(16526)]));
			}
		}
		
		[ConfigurationProperty("JQuerySupport",IsRequired=true)]
		public bool JQuerySupport
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]get
			{
				return ((bool)(base[z.ResourceStrings.awr(16548)]));
			}
		}
		
		
		[ConfigurationProperty("ChartSupport",IsRequired=true)]
		public bool ChartSupport
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]get
			{
				return ((bool)(base[z.ResourceStrings.awr(16578)]));
			}
		}
	}
	
	public class MainForms: ConfigurationElementCollection
	{
		/// <summary>
		/// Every new collection starts with one fresh element, which Initalize skips while its
		/// StrongName is empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]public MainForms()
		{
			Add((MainForm)CreateNewElement());
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]public void Add(MainForm customElement)
		{
			BaseAdd(customElement);
		}
		
		/// <summary>
		/// Passing false means adding an element whose StrongName key is already present does not
		/// throw.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]protected override void BaseAdd(ConfigurationElement element)
		{
			BaseAdd(element, false);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]public void Remove(MainForm customElement)
		{
			BaseRemove(customElement);
		}
		
		public override ConfigurationElementCollectionType CollectionType
		{ 
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]get
			{
				// AddRemoveClearMap lets the configuration use add, remove and clear elements,
				// keyed by StrongName through GetElementKey.
				return ConfigurationElementCollectionType.AddRemoveClearMap;
			}
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]protected override ConfigurationElement CreateNewElement()
		{
			return new MainForm();
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]protected override object GetElementKey(ConfigurationElement element)
		{
			return ((MainForm)(element)).StrongName;
		}
		
		public MainForm this[int Index]
		{ 
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]get
			{
				return ((MainForm)(BaseGet(Index)));
			}
			
			// Setting an index replaces whatever element is there by removing it first, then
			// inserting the new one at the same position.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]set
			{
				if ((BaseGet(Index) != null))
				{
					BaseRemoveAt(Index);
				}
				BaseAdd(Index, value);
			}
		}
	}
	
	public class MainForm: ConfigurationElement
	{
		[ConfigurationProperty("StrongName",IsRequired=true)]
		public string StrongName
		{ 
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]get
			{
				return ((string)(base[z.ResourceStrings.awr(16606)]));
			}
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]set
			{
				base[z.ResourceStrings.awr(16630)] = value;
			}
		}
	}
}
