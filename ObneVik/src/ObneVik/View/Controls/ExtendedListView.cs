/*
 * A ListView that keeps its GridView column widths across sessions in Settings under
 * "GuiNamespace", with the key Name plus "CW", as comma-separated integers. On load it records the
 * starting columns in a static dictionary keyed by Name and applies any saved widths; on unload,
 * or when EventAggregator raises application closing, it saves each column's ActualWidth. Without
 * a Name or a View nothing is read or saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ObneVik.Utils;
using ObneVik.Utils.AttachedBehaviours;
using DotNetCommon.Utils;

namespace ObneVik.View.Controls
{
	public class ExtendedListView : ListView
	{
		public ExtendedListView()
		{
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnApplicationClosing()
		{
			OnUnloaded(null, null);
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// Removing before adding leaves exactly one subscription however many times the
			// control is loaded.
			EventAggregator.OnApplicationClosing -= OnApplicationClosing;
			EventAggregator.OnApplicationClosing += OnApplicationClosing;
			if (string.IsNullOrEmpty(Name))
			{
				return;
			}
			if (View == null)
				return;
			var gridView = (GridView)View;
			var list = new List<GridViewColumn>();
			list.AddRange(gridView.Columns);
			InitialColumnsDictionary[Name] = list;
			SetColumnWidth();
		}

		private void SetColumnWidth()
		{
			// For example "120,80,200" parses to [120, 80, 200], and width i goes to column i only
			// if that column is visible; a bad number or more values than columns throws and is
			// swallowed, leaving widths already applied in place.
			var st = Settings.GetString("GuiNamespace", Name + "CW",string.Empty);
			var gridView = (GridView)View;
			if (!string.IsNullOrEmpty(st))
				try
				{
					var l =
						st.Split(','). 
							Select(s => Convert.ToInt32(s)).
							ToList<Int32>();
					if (l.Count <= 0) return;
					for (var i = 0; i < l.Count; i++)
					{
						var column = gridView.Columns[i];
						if (GridViewColumnVisibilityManager.GetIsVisible(column))
						{
							column.Width = l[i];
						}
					}
				}
				catch (Exception)
				{
				}

		}

		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			EventAggregator.OnApplicationClosing -= OnApplicationClosing;
			if (string.IsNullOrEmpty(Name))
			{
				return;
			}
			if (View == null)
				return;
			SaveColumnWidth();
		}

		private void SaveColumnWidth()
		{
			// Widths are truncated to int; columns of 120.6 and 80 produce ",120,80", which the
			// Trim turns into "120,80".
			var l =
				((GridView)View)
				.Columns.Select(column => (int)column.ActualWidth).
				ToList<Int32>();
			var sb = new StringBuilder();
			foreach (int i in l)
			{
				sb.Append("," + i);
			}
			var st = sb.ToString();
			st = st.Trim(',');
			Settings.SetString("GuiNamespace", Name + "CW", st);
		}

		/// <summary>
		/// Shared by all instances; a later load with the same Name replaces the earlier list.
		/// </summary>
		public static Dictionary<string,List<GridViewColumn>> InitialColumnsDictionary = new Dictionary<string, List<GridViewColumn>>();

	}
}
