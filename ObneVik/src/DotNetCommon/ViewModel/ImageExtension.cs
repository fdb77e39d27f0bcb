/*
 * Represents one supported file type for display: the constructor asks the daemon engine's file
 * association manager for its extension text and current association state, and ExtName adds the
 * optional description.
 */
using System;
using DotNetCommon.Utils;
using EngineLib;
using UacHelper.SharedClasses;

namespace DotNetCommon.ViewModel
{
	public class ImageExtension : ImageExtensionBase
	{
		public string ExtName
		{
			get
			{
				// A null or empty description yields the bare extension text.
				if (string.IsNullOrEmpty(_description))
				{
					return _extName;
				}
				return _extName + " " + _description;
			}
		}

		public ImageExtension(SupportedFileType fileType, string description = null)
		{
			_description = description;
			base.FileType = fileType;
			EngineHelper.DaemonEngine.GetFileAssociationManager().FileAssociationToString(fileType, out _extName);
			base.Checked = Convert.ToBoolean(EngineHelper.DaemonEngine.GetFileAssociationManager().IsFileAssociated(fileType));
		}
	}
}
