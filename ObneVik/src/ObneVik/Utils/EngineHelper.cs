/*
 * Static helpers that sit between the UI and the disc engine. They turn the engine's
 * supported-format lists into file-dialog filter strings and format device names, sizes, times and
 * file-system flags for display. They classify images and discs by extension or by the engine's
 * media info, pick unique file and folder names, and collect the files that make up one image.
 * They also handle native string marshalling and a few file-system and shell tasks. The class
 * keeps no state of its own: engine calls go through BaseApp.daemonEngine, and several methods
 * show message boxes or hand work to the main dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EngineLib;
using System.Runtime.InteropServices;
using System.IO;
using ObneVik.View.SecondaryWindows;
using System.Collections.Specialized;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using ObneVik.ViewModel.Wizards.Base;
using DotNetCommon;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

namespace ObneVik.Utils
{
	internal static class EngineHelper
	{
		/// <summary>
		/// Native open-file dialog. On return it fills a pointer to an array of string pointers and
		/// their count; ShowOpenDialog reads those strings as Unicode and frees them with
		/// FreeCoTaskMem.
		/// </summary>
		[DllImport("DTCommonRes.dll", EntryPoint = "ShowFileDialogEx", CharSet = CharSet.Auto)]
		static extern void ShowFileDialogEx(string lpszTitle, string lpszFilter, out IntPtr UnmanagedStringArray, out int iStringsCountReceiver);

		/// <summary>
		/// The engine the program got at start.
		/// </summary>
		public static IDaemonProEngine DaemonEngine
		{
			// Goes through BaseAppCore, while the rest of this class reads BaseApp.daemonEngine
			// directly.
			get { return BaseAppCore.DaemonEngine; }
		}

		/// <summary>
		/// Builds a display name such as "(E:) VendorX DVD-RW (Label)" from the drive letter,
		/// vendor and model. When no media is present, a localized status text goes in the last
		/// parentheses instead of the media label.
		/// </summary>
		public static string GetPhysicalDeviceName(IPhysicalDevice physicalDevice)
		{
			// GetLetter returns a numeric code that is turned into a char, so 69 becomes 'E'.
			char drive = Convert.ToChar(physicalDevice.GetLetter());
			string deviceName;
			string mediaLabel = physicalDevice.GetMediaLabel();
			IDeviceInfo deviceBasicInfo = physicalDevice.GetDeviceInfo(EngineLib.TypeVolumeProperties.vdpBasic);
			string Vendor = deviceBasicInfo.GetVendor();
			string ProductId = deviceBasicInfo.GetModel();

			if (physicalDevice.GetState() == TypeDeviceState.vdsMediaPresent)
			{
				deviceName = "(" + Convert.ToString(drive) + ":) " + Vendor + " " + ProductId;
				// An empty label adds nothing, so "(E:) VendorX DVD-RW" is left without a trailing
				// "()".
				if (mediaLabel != "")
				{
					deviceName = deviceName + " (" + mediaLabel + ")";
				}
			}
			else
			{
				deviceName = "(" + Convert.ToString(drive) + ":) " + Vendor + " " + ProductId + " (" + Localization.GetString(4129) + ")";
			}

			return deviceName;
		}

		public static string GetSpeed(TSpeed speed)
		{
			// Reads the speed text that pSpeedX points to; this method does not free that memory.
			return Marshal.PtrToStringAuto(speed.pSpeedX);
		}

		/// <summary>
		/// Maps each ImagesType preset to a set of hide flags for the overload below. Any value not
		/// listed falls to the default branch, where nothing is hidden. Named arguments are used,
		/// so the order here does not need to match the parameter order.
		/// </summary>
		public static string GetReadImageMask(ImagesType type)
		{
			string mask = null;
			switch (type)
			{
				case ImagesType.AllDiscImages:
				mask = GetReadImageMask(hideMds: false, hideMdx: false, hideAudio: false, hideTc: true, hideVmdk: true, hideVdi : true, hideVhd: true, hideZip: true, hideIscsi: true, hideIso: false, hideOtherImages: false, hideCue: false);
					break;
				case ImagesType.AllDiscImagesExcludeAudio:
				mask = GetReadImageMask(hideMds: false, hideMdx: false, hideAudio: true, hideTc: true, hideVmdk: true, hideVdi: true, hideVhd: true, hideZip: true, hideIscsi: true, hideIso: false, hideOtherImages: false, hideCue: false);
					break;
				case ImagesType.AudioOnly:
					mask = GetReadImageMask(hideMds: false, hideMdx: false, hideAudio: false, hideTc: true, hideVmdk: true, hideVdi: true, hideVhd: true, hideZip: true, hideIscsi: true, hideIso: true, hideOtherImages: false, hideCue: false);
					break;
				case ImagesType.DtImages:
				mask = GetReadImageMask(hideMds: false, hideMdx: false, hideAudio: true, hideTc: true, hideVmdk: true, hideVdi: true, hideVhd: true, hideZip: true, hideIscsi: true, hideIso: true, hideOtherImages: true, hideCue: true);
					break;
				default:
				mask = GetReadImageMask(hideMds: false, hideMdx: false, hideAudio: false, hideTc: false, hideVmdk: false, hideVdi: false, hideVhd: false, hideZip: false, hideIscsi: false, hideIso: false, hideOtherImages: false, hideCue: false);


				break;
			}

			return mask;
		}

		/// <summary>
		/// Builds a filter of the form "&lt;all label&gt;|m1;m2|Desc1(m1)|m1|Desc2(m2)|m2" from the
		/// engine's supported-image list. An item is skipped when a set hide flag's extension
		/// appears anywhere in the item's mask text, because the match is a plain substring test.
		/// </summary>
		public static string GetReadImageMask(bool hideMdx = false, bool hideMds =false, bool hideAudio = false, bool hideVhd = false ,bool hideVmdk = false, bool hideVdi = false,
			bool hideTc = false, bool hideZip = false, bool hideIscsi = false, bool hideIso = false, bool hideOtherImages = false, bool hideCue = false)
		{
			ISupportedImages pSupportedImages = BaseApp.daemonEngine.GetSupportedImages();
			int supportedImagesCount = pSupportedImages.GetCount();

			string strFilter = "";
			string allExtensionsStr = "";
			
			for (int i = 0; i < supportedImagesCount; i++)
			{
				string itemMask = pSupportedImages.GetItem(i).GetMask();
				// A single mask can list several extensions, so one hit on any of them drops the
				// whole entry.
				if ((hideMdx && itemMask.Contains(".mdx")) ||
					(hideMds && (itemMask.Contains(".mds") || itemMask.Contains(".mdf"))) ||
					(hideVhd && itemMask.Contains(".vhd")) ||
					(hideTc && itemMask.Contains(".tc")) ||
					(hideIscsi && itemMask.Contains(".iscsi")) ||
					(hideZip && itemMask.Contains(".zip")) ||
					(hideVmdk && itemMask.Contains(".vmdk")) ||
					(hideVdi && itemMask.Contains(".vdi")) ||
					(hideIso && (itemMask.Contains(".iso") || itemMask.Contains(".isz") || itemMask.Contains(".img"))) ||
					(hideAudio && (itemMask.Contains(".flac") || itemMask.Contains(".ape") || itemMask.Contains(".wav"))) ||
					(hideOtherImages && (itemMask.Contains(".b5t") || itemMask.Contains(".b6t") || itemMask.Contains(".bwt") ||itemMask.Contains(".ccd") || itemMask.Contains(".nrg") || itemMask.Contains(".cdi"))) ||
					(hideCue && itemMask.Contains(".cue")))
				{
					continue;
				}
				
				strFilter = strFilter + pSupportedImages.GetItem(i).GetDescription();
				strFilter = strFilter + "(" + itemMask + ")";
				strFilter = strFilter + "|" + itemMask;
				
				allExtensionsStr += itemMask;
				
				// A separator is added after every entry except the engine's last item. If that
				// last item was skipped, the previous entry still ends with ';' and '|', and the
				// two checks after the loop remove them.
				if (i < supportedImagesCount - 1)
				{
					allExtensionsStr += ";";
					strFilter += "|";
				}
			}
			
			// Trims one trailing separator, for example "*.mds;*.iso;" becomes "*.mds;*.iso".
			if (allExtensionsStr.ElementAt(allExtensionsStr.Length - 1) == ';')
			{
				allExtensionsStr = allExtensionsStr.Remove(allExtensionsStr.Length - 1, 1);
			}
			if (strFilter.ElementAt(strFilter.Length - 1) == '|')
			{
				strFilter = strFilter.Remove(strFilter.Length - 1, 1);
			}
			
			return Localization.GetString(5080) + "|" + allExtensionsStr +
				   "|" + strFilter;
		}

		/// <summary>
		/// Returns a one-entry filter for a single extension; ".iso" and "iso" both give "&lt;iso
		/// text&gt; (*.iso)|*.iso". Replace removes every dot, not only the leading one.
		/// </summary>
		public static string GetSingleReadMaskByExtension(string extension)
		{
			string strFilter = "";
			extension = extension.Replace(".", "");
			// Extensions other than the five listed keep an empty description, giving "
			// (*.xyz)|*.xyz".
			switch (extension)
			{
				case "mdx":
					strFilter = Localization.GetString(64518);
					break;
				case "mds":
				case "mdf":
					strFilter = Localization.GetString(64505);
					break;
				case "iso":
					strFilter = Localization.GetString(64501);
					break;
				case "ape":
					strFilter = Localization.GetString(64589);
					break;
			}
			strFilter = strFilter + " (*." + extension + ")|*." + extension;
			return strFilter;
		}

		/// <summary>
		/// Builds an audio filter: a combined entry first, then one entry per engine audio type,
		/// then a localized all-files entry "(*.*)|*.*".
		/// </summary>
		public static string GetSupportedAudioMask()
		{
			ISupportedAudioFiles pSupportedAudio = BaseApp.daemonEngine.GetSupportedAudio();
			int SupportedAudioCount = pSupportedAudio.GetCount();

			string strFilter = "";
			string allExtensionsStr = "";
			for (int i = 0; i < SupportedAudioCount; i++)
			{
				ISupportedAudio pItem = pSupportedAudio.GetItem(i);
				string mask = pItem.GetMask();
				string description = pItem.GetDescription();
				description = description + " (" + mask + ")";
				// Each entry ends with '|', so the closing all-files entry can be appended with no
				// separator in between.
				strFilter = strFilter + description + "|" + mask + "|";

				allExtensionsStr += mask;

				if (i < SupportedAudioCount - 1)
				{
					allExtensionsStr += ";";
				}
			}

			return Localization.GetString(4667) + " (" + allExtensionsStr + ")|" + allExtensionsStr + "|" + strFilter +
				   Localization.GetString(4042) + " (*.*)|*.*";
		}

		// "The last four sizes from there should look like this: '244 МБ', '999 МБ', '9.76 ГБ', '97.7 ГБ'"
		static string CorrectedStringSizeFromDecimal(double fileSize)
		{
			string resultSize = "";

			if (fileSize < 10) resultSize = (Math.Truncate(fileSize * 100) / 100).ToString();
			else if (fileSize < 100) resultSize = (Math.Truncate(fileSize * 10) / 10).ToString();
			else resultSize = Math.Truncate(fileSize).ToString();

			return resultSize;
		}


		/// <summary>
		/// Formats a byte count with up to four units indexed by powers of 1024. For example,
		/// 10,240,000 gives floor(log1024) = 2 and 10,240,000 / 1,048,576 = 9.765625. That rounds
		/// to 9.77 and then truncates to "9.77" followed by the third unit.
		/// </summary>
		public static string GetFileSizeString(long fileSize)
		{
			string[] lengthUnits = new string[] { Localization.GetString(10546), Localization.GetString(4105), Localization.GetString(4106), Localization.GetString(4107) };
			// Zero is handled first because Math.Log(0) is negative infinity and could not be used
			// as a unit index.
			if (fileSize == 0)
			{
				return "0" + lengthUnits[0];
			}
			long absolluteValue = Math.Abs(fileSize);
			int power = Convert.ToInt32(Math.Floor(Math.Log(absolluteValue, 1024)));
			// Values above the fourth unit stay in that unit, so 2048 of the fourth unit prints as
			// "2048".
			power = power > 3 ? 3 : power;
			// Rounding to two places happens before truncation, so 9.999 becomes 10 here and then
			// prints as "10".
			double normValue = Math.Round((absolluteValue / Math.Pow(1024, power)), 2);
			return CorrectedStringSizeFromDecimal(Math.Sign(fileSize) * normValue) + " " + lengthUnits[power];
		}

		/// <summary>
		/// Inserts a comma every three digits from the right. "1234567" becomes "1234,567" and then
		/// "1,234,567". It works on characters only, so a sign or decimal part is not handled.
		/// </summary>
		static private string DivideFileString(string sString)
		{
			int pos = sString.Length - 1;
			while (pos > 2)
			{
				pos = pos - 3;
				sString = sString.Insert(pos + 1, ",");
			}
			return sString;
		}

		/// <summary>
		/// Formats seconds as "mm:ss", or "hh:mm:ss" once the total reaches an hour. 125 gives
		/// "02:05" and 3725 gives "01:02:05". The hour part is only padded to two digits, so 100
		/// hours prints as "100".
		/// </summary>
		public static string FormatTime(long nSeconds)
		{
			string nSec = Convert.ToString(nSeconds % 60);
			if (nSec.Length == 1)
			{
				nSec = "0" + nSec;
			}
			long temp = nSeconds / 60;
			string nMin = Convert.ToString(temp % 60);
			if (nMin.Length == 1)
			{
				nMin = "0" + nMin;
			}
			temp = temp / 60;
			if (temp == 0)
			{
				return nMin + ":" + nSec;
			}
			else
			{
				string nHour = Convert.ToString(temp);
				if (nHour.Length == 1)
				{
					nHour = "0" + nHour;
				}
				return nHour + ":" + nMin + ":" + nSec;
			}
		}

		/// <summary>
		/// Joins the present file-system flags into text such as "Bootable ISO9660 + Joliet + UDF".
		/// ISO9660 is not preceded by '+'. Without the boot flag the result starts with a space ("
		/// ISO9660"), and with no flags set it is empty.
		/// </summary>
		public static string GetFileSystemString(TDiskFileSystem type)
		{
			string sResType = "";
			if (type.bElToritoBootRecordPresent == 1)
			{
				sResType = sResType + "Bootable";
			}
			if (type.bISO9660Present == 1)
			{
				sResType = sResType + " ISO9660";
			}
			if (type.bJolietPresent == 1)
			{
				if (sResType != "")
				{
					sResType = sResType + " +";
				}
				sResType = sResType + " Joliet";
			}
			if (type.bUDFPresent == 1)
			{
				if (sResType != "")
				{
					sResType = sResType + " +";
				}
				sResType = sResType + " UDF";
			}
			return sResType;
		}

		/// <summary>
		/// Returns sFolderName if the node list has no node with that name, else tries "Name(2)",
		/// "Name(3)" and so on. If "New" and "New(2)" exist, the result is "New(3)".
		/// </summary>
		public static string GetUniqueFolderName(INodeList pNodeList, string sFolderName)
		{
			string sName = sFolderName;
			INode pNode;
			long num = 1;
			do
			{
				pNodeList.FindNode(sName, out pNode);
				if (pNode == null)
				{
					break;
				}
				// num starts at 1 and is increased before first use, so the first numbered
				// candidate is (2), not (1).
				num += 1;
				sName = sFolderName;
				sName += "(";
				sName += num.ToString();
				sName += ")";
			}
			while (pNode != null);

			return sName;
		}

		/// <summary>
		/// Returns a free path in the same folder, for example "img(2).iso" and then "img(3).iso"
		/// while earlier ones exist. If the path does not exist and no stripping is asked for, it
		/// comes back unchanged, as it does when any exception is thrown.
		/// </summary>
		public static string GetUniqueFileName(string filePath, bool needDeleteNumerationInBraces = false)
		{
			try
			{
				if (needDeleteNumerationInBraces || File.Exists(filePath))
				{
					string directoryPath;
					var fi = new FileInfo(filePath);
					// If the directory cannot be resolved, candidates are built in
					// Settings.DefaultImagesFolder instead.
					try { directoryPath = fi.Directory.FullName; }
					catch (Exception) { directoryPath = Settings.DefaultImagesFolder; }

					string name;
					if (needDeleteNumerationInBraces)
					{
						// With stripping, "img(2).iso" first becomes "img.iso". That name is
						// returned as is when it does not exist, even if the original path was
						// free.
						name = GetFileNameWithoutNumerationInBraces(fi.Name);
					}
					else
					{
						name = fi.Name.Remove(0, fi.Name.LastIndexOf('\\') + 1);
					}
				
					// nameWithoutExtention is taken once from the base name, so each loop pass
					// replaces the number rather than appending a new one.
					string nameWithoutExtention = name.LastIndexOf('.') < 0 ? name : name.Remove(name.LastIndexOf('.'));
					
					int number = 2;
					while (File.Exists(directoryPath + "\\" + name))
					{
						string extention = name.LastIndexOf('.') < 0 ? string.Empty : name.Remove(0, name.LastIndexOf('.'));
						name = string.Format("{0}({2}){1}", nameWithoutExtention, extention, number++);
					}


					return new FileInfo(directoryPath + "\\" + name).FullName;
				}
				
				return filePath;
			}
			catch (Exception)
			{
				return filePath;
			}
		}

		/// <summary>
		/// Drops a "(n)" group that sits just before the extension, so "img(3).iso" becomes
		/// "img.iso". Only the first '(' and first ')' are looked at, and any leading path is cut
		/// off first. The input comes back whole when Validators.ValidateNumeric returns a non-null
		/// result for the text between them.
		/// </summary>
		public static string GetFileNameWithoutNumerationInBraces(string input)
		{
			input = input.Remove(0, input.LastIndexOf('\\') + 1);
			int leftbr = input.IndexOf('(');
			int rightbr = input.IndexOf(')');
			var str = string.Empty;

			// The group is only extracted when ')' is directly followed by '.'. Otherwise str
			// stays empty and the numeric check decides the result.
			if (leftbr != -1 && rightbr != -1 && rightbr - leftbr > 0 && rightbr < input.Length - 1  && input[rightbr + 1] == '.')
			{
				str = input.Substring(leftbr + 1, rightbr - leftbr - 1);
			}
	
			if (Validators.ValidateNumeric(str) != null)
				return input;
	
			return input.Remove(leftbr, rightbr - leftbr + 1);
		}

		/// <summary>
		/// Reads the number from the first "(...)" group of the file name, so "img(3).iso" gives 3.
		/// It returns -1 when ValidateNumeric reports the text as non-null. Unlike the method
		/// above, no '.' is required after ')'.
		/// </summary>
		public static int GetFileNameNumerationfromBraces(string input)
		{
			input = input.Remove(0, input.LastIndexOf('\\') + 1);
			int leftbr = input.IndexOf('(');
			int rightbr = input.IndexOf(')');
			var str = string.Empty;

			if (leftbr != -1 && rightbr != -1 && rightbr - leftbr > 0)
			{
				str = input.Substring(leftbr + 1, rightbr - leftbr - 1);
			}

			if (Validators.ValidateNumeric(str) != null)
				return -1;

			return Convert.ToInt32(str);
		}

		/// <summary>
		/// used only for ICImages when icimage tray state changed
		/// </summary>
		public static IImageInfo GetImageInfoForICImage(string imagePath)
		{
			IImageInfo info = null;

			ITreeItems pRootFolder;
			// Searches the engine's image catalog from its root folder for an item whose file-name
			// field matches imagePath. null is returned when nothing matches.
			BaseApp.daemonEngine.GetImageCatalog().GetRootFolder(out pRootFolder);
			ITreeItem pTreeItem;
			pRootFolder.FindItem(imagePath, FieldType.ftFileName, true, out pTreeItem);
			// check for null
			if (pTreeItem != null)
			{
				pTreeItem.GetImageInfo(out info);
			}

			return info;
		}

		/// <summary>
		/// True when the engine reports at least one audio track for the image. Paths starting with
		/// two backslashes (network shares) are revalidated first so the media info is current.
		/// </summary>
		private static bool CheckIsAudioImage(string imageName)
		{
			IImageInfo pImageInfo;
			BaseApp.daemonEngine.GetImageInfo(imageName, out pImageInfo);
			if (pImageInfo != null)
			{
				if ((imageName.Length > 2) && (imageName.Substring(0, 2) == "\\\\"))
				{
					// update info about image
					pImageInfo.RefreshValidation(1);
				}
				IMediaInfo pMediaInfo = pImageInfo.GetMediaInfo();
				if (pMediaInfo != null)
				{
					for(int i = 0; i < pMediaInfo.GetTracksNum(); i++)
					{
						if(pMediaInfo.GetTrack(i, 1).TrackType == TTrackType.ttAudio)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// When executeViaMainDispatcher is set, the check runs through
		/// ThreadHelper.ExecuteInMainDispatcher with true as its second argument. The lambda's
		/// write to rBool must happen before that call returns, or false is returned.
		/// </summary>
		public static bool IsAudioImage(string imageName, bool executeViaMainDispatcher = false)
		{
			var rBool = false;
			if (executeViaMainDispatcher)
			{
				ThreadHelper.ExecuteInMainDispatcher(() => rBool = CheckIsAudioImage(imageName), true);
			}
			else
			{
				rBool = CheckIsAudioImage(imageName);
			}

			return rBool;
		}

		/// <summary>
		/// Same lookup and network-path revalidation as CheckIsAudioImage, but the test is for more
		/// than one session on the media.
		/// </summary>
		private static bool CheckIsMultisessionImage(string imageName)
		{
			IImageInfo pImageInfo;
			BaseApp.daemonEngine.GetImageInfo(imageName, out pImageInfo);
			if (pImageInfo != null)
			{
				if ((imageName.Length > 2) && (imageName.Substring(0, 2) == "\\\\"))
				{
					// update info about image
					pImageInfo.RefreshValidation(1);
				}
				IMediaInfo pMediaInfo = pImageInfo.GetMediaInfo();
				if (pMediaInfo != null)
				{
					if (pMediaInfo.GetSessionsNum() > 1)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Same dispatcher handling as IsAudioImage.
		/// </summary>
		public static bool IsMultisessionImage(string imageName, bool executeViaMainDispatcher = false)
		{
			var rBool = false;
			if (executeViaMainDispatcher)
			{
				ThreadHelper.ExecuteInMainDispatcher(() => rBool = CheckIsMultisessionImage(imageName), true);
			}
			else
			{
				rBool = CheckIsMultisessionImage(imageName);
			}

			return rBool;
		}

		/// <summary>
		/// True only for a CD-type disc whose tracks are all audio. A CD with no tracks, or with
		/// any data track, gives false.
		/// </summary>
		public static bool IsAudioCD(EngineLib.IDeviceInfo deviceInfo)
		{
			if (!IsCDDisc(deviceInfo.GetDiskType()))
			{
				return false;
			}

			IMediaInfo info = deviceInfo.GetMediaInfo();
			int tracksCount = info.GetTracksNum();

			if (tracksCount == 0)
			{
				return false;
			}

			for (int i = 0; i < tracksCount; i++)
			{

				if (info.GetTrack(i, 1).TrackType != TTrackType.ttAudio)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// CD types, including the DD-CD variants.
		/// </summary>
		public static bool IsCDDisc(EngineLib.DiskType diskType)
		{
			switch (diskType)
			{
				case DiskType.dtCDRW:
				case DiskType.dtCDR:
				case DiskType.dtCDROM:
				case DiskType.dtDDCDR:
				case DiskType.dtDDCDROM:
				case DiskType.dtDDCDRW:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Rewritable types. dtCDRW and dtDDCDRW are in both this list and IsCDDisc.
		/// </summary>
		public static bool IsRWDisc(EngineLib.DiskType diskType)
		{
			switch (diskType)
			{
				case DiskType.dtDVDRWSR:
				case DiskType.dtDVDPLUSRW:
				case DiskType.dtHDDVDRW:
				case DiskType.dtDVDRAM:
				case DiskType.dtDVDRWRO:
				case DiskType.dtCDRW:
				case DiskType.dtDDCDRW:
				case DiskType.dtBDRE:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Write-once types. dtDDCDR is in IsCDDisc but not in this list, so IsWritableDisc is
		/// false for it.
		/// </summary>
		public static bool IsRDisc(EngineLib.DiskType diskType)
		{
			switch (diskType)
			{
				case DiskType.dtCDR:
				case DiskType.dtDVDR:
				case DiskType.dtDVDPLUSR:
				case DiskType.dtDVDR_DL:
				case DiskType.dtDVDPLUSR_DL:
				case DiskType.dtHDDVDR:
				case DiskType.dtBDR:
					return true;
			}
			return false;
		}

		public static bool IsWritableDisc(EngineLib.DiskType diskType)
		{
			if (IsRWDisc(diskType) || IsRDisc(diskType))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rejects a name containing any of the nine characters / \ : * ? " &lt; &gt; |. No other
		/// check is made, so an empty string passes.
		/// </summary>
		public static bool IsFileFolderNameValid(string filename)
		{
			string invalidSymbols = "/\\:*?\"<>|";

			for (int i = 0; i < invalidSymbols.Length; i++)
			{
				if (filename.Contains(invalidSymbols.ElementAt(i)))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the per-user or machine-wide application-data folder plus a fixed subfolder,
		/// with a trailing backslash. The folder is created first so callers can write to it
		/// straight away.
		/// </summary>
		public static string GetSettingsFolder(bool IsLocal)
		{
			string settingsFolder = (IsLocal? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData):
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) + "\\DAEMON Tools Lite";

			Directory.CreateDirectory(settingsFolder);
			return settingsFolder + "\\";
		}

		/// <summary>
		/// Trying to create a folder with all the subfolders to the specified file
		/// </summary>
		/// <param name="path">full path to file</param>
		/// <returns>true - the directory was created, otherwise - false</returns>
		public static bool TryCreateFolderAndFile(string path)
		{
			// create all subfolders
			string directory = Path.GetDirectoryName(path);
			// A missing directory is only created after the user answers Yes. No or a creation
			// failure returns false, and failures also show an error box.
			if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
			{
				if(DTMessageBox.Show(Localization.GetString(4363),
					Localization.GetString(5113), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					try { Directory.CreateDirectory(directory); }
					catch (UnauthorizedAccessException) 
					{ 
						DTMessageBox.Show(Localization.GetString(4180), 
							Localization.GetString(4276), MessageBoxButton.OK, MessageBoxImage.Error); 
						return false; 
					}
					catch (Exception) 
					{ 
						DTMessageBox.Show(Localization.GetString(8503), 
							Localization.GetString(4180), MessageBoxButton.OK, MessageBoxImage.Error); 
						return false; 
					}
				}
				else {return false;}
			}
			// check permission in folder
			try
			{
				// When path has no directory part, the path itself is used as the folder to test.
				string folderPath = String.IsNullOrEmpty(directory) ? path : directory;
				// Write access is checked by creating and deleting an empty file with a GUID name.
				// The target file itself is never created.
				string tempPath = Path.Combine(folderPath, Guid.NewGuid() + ".tmp");
				using (FileStream stream = File.Create(tempPath)) { }
				File.Delete(tempPath);
			}
			catch (UnauthorizedAccessException) 
			{
				DTMessageBox.Show(Localization.GetString(9144), 
					Localization.GetString(4276), MessageBoxButton.OK, MessageBoxImage.Error);
				return false; 
			}
			catch (Exception) 
			{
				DTMessageBox.Show(Localization.GetString(8503), 
					Localization.GetString(4180), MessageBoxButton.OK, MessageBoxImage.Error);
				return false; 
			}

			return true;
		}

		/// <summary>
		/// Check image file containers VHD, VMDK, TC, ISCSI, VDI
		/// </summary>
		public static bool IsSPTDImage(string imagePath)
		{
			string extension = (Path.GetExtension(imagePath) ?? string.Empty).ToLowerInvariant();
			if (extension == ".vhd" || extension == ".iscsi" || extension == ".tc" || extension == ".vmdk" || extension == ".vdi")
				return false;
			return true;
		}

		/// <summary>
		/// Checks the file extension for VHD
		/// </summary>
		/// <param name="imagePath">path to file</param>
		public static bool IsVHD(string imagePath)
		{
			string fileExtension = Path.GetExtension(imagePath);
			return (!String.IsNullOrEmpty(fileExtension) && (fileExtension.ToLowerInvariant() == ".vhd"));
		}

		/// <summary>
		/// Checks the file extension for VMDK
		/// </summary>
		/// <param name="imagePath">path to file</param>
		public static bool IsVMDK(string imagePath)
		{
			string fileExtension = Path.GetExtension(imagePath);
			return (!String.IsNullOrEmpty(fileExtension) && (fileExtension.ToLowerInvariant() == ".vmdk"));
		}

		/// <summary>
		/// Checks the file extension for VDI
		/// </summary>
		/// <param name="imagePath">path to file</param>
		public static bool IsVDI(string imagePath)
		{
			string fileExtension = Path.GetExtension(imagePath);
			return (!String.IsNullOrEmpty(fileExtension) && (fileExtension.ToLowerInvariant() == ".vdi"));
		}

		/// <summary>
		/// Checks the file extension for TrueCrypt images
		/// </summary>
		/// <param name="imagePath">path to file</param>
		public static bool IsTrueCrypt(string imagePath)
		{
			string fileExtension = Path.GetExtension(imagePath);
			return (!String.IsNullOrEmpty(fileExtension) && (fileExtension.ToLowerInvariant() == ".tc"));
		}

		/// <summary>
		/// Checks the file extension for mounted as removable HDD images
		/// </summary>
		/// <param name="imagePath">path to file</param>
		public static bool IsHDD(string imagePath)
		{
			// ISCSI and ZIP are not part of this group.
			return (IsVHD(imagePath) || IsVMDK(imagePath) || IsTrueCrypt(imagePath) || IsVDI(imagePath));
		}

		/// <summary>
		/// Checks the file extension for archive files format(ZIP)
		/// </summary>
		/// <param name="imagePath">path to file</param>
		public static bool IsZIP(string imagePath)
		{
			string fileExtension = Path.GetExtension(imagePath);
			return (!String.IsNullOrEmpty(fileExtension) && (fileExtension.ToLowerInvariant() == ".zip"));
		}

		/// <summary>
		/// Checks the file extension for archive files (ZIP is the archive format the engine opens)
		/// </summary>
		public static bool IsArchive(string imagePath)
		{
			return IsZIP(imagePath);
		}

		/// <summary>
		/// Checks the file extension for iscsi files format(ISCSI)
		/// </summary>
		/// <param name="imagePath">path to file</param>
		public static bool IsISCSI(string imagePath)
		{
			string fileExtension = Path.GetExtension(imagePath);
			return (!String.IsNullOrEmpty(fileExtension) && (fileExtension.ToLowerInvariant() == ".iscsi"));
		}

		//Delete the image and all garbage files
		public static void DeleteImageFile(string sFileName)
		{
			try
			{
				File.Delete(sFileName);

				string extension = Path.GetExtension(sFileName);
				// sPath is the full name with its extension removed, so "C:\d\disc.mds" becomes
				// "C:\d\disc".
				string sPath = sFileName.Remove(sFileName.IndexOf(extension), extension.Length);

				if (extension.ToLower() == ".mds")
				{
					File.Delete(sPath + ".mdf");
					for (int i = 0; i < 1000; i++)
					{
						string sNum = i.ToString();
						// The count is fitted into a four-character extension: 0 gives ".md0", 12
						// gives ".m12" and 345 gives ".345". Each of the 1000 names is tried
						// whether it exists or not.
						extension = (".mdf".Remove(4 - sNum.Length)) + sNum;
						File.Delete(sPath + extension);
					}
				}
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Add or change extension of image if needed
		/// </summary>
		/// <param name="imagePath">path to image</param>
		/// <param name="desiredExtension">desireble extension</param>
		/// <returns>path to image with right extension</returns>
		public static string AddChangeExtension(string imagePath, string desiredExtension)
		{
			try
			{
				var fileInfo = new FileInfo(imagePath);
				string currentExtension = fileInfo.Extension;
				if (String.IsNullOrEmpty(currentExtension))
					imagePath = imagePath + "." + desiredExtension;
				if(currentExtension != desiredExtension)
					imagePath = Path.ChangeExtension(imagePath, desiredExtension);
			}
			catch (Exception)
			{

			}
			return imagePath;
		}

		/// <summary>
		/// Returns null when nothing was chosen, else the chosen paths. The native array is freed
		/// inside the marshalling helper, so the pointer must not be used after that call.
		/// </summary>
		public static StringCollection ShowOpenDialog(string filter, string title)
		{
			int iStringsCount = 0;
			IntPtr UnmanagedStringArray = IntPtr.Zero;
			ShowFileDialogEx(title, filter, out UnmanagedStringArray, out iStringsCount);
			if (iStringsCount == 0)
				return null;

			string[] sFileNames = null;
			MarshalUnmananagedStrArray2ManagedStrArray(UnmanagedStringArray, iStringsCount, out sFileNames);

			StringCollection collection = new StringCollection();
			collection.AddRange(sFileNames);
			return collection;
		}

		/// <summary>
		/// Convert Unmanaged arrage of strings to managed string array
		/// </summary>
		private static void MarshalUnmananagedStrArray2ManagedStrArray(System.IntPtr pUnmanagedStringArray,
			Int32 StringCount,
			out string[] ManagedStringArray)
		{

			// The native block holds StringCount pointers; all of them are copied out before any
			// string is freed.
			IntPtr[] pIntPtrArray = new IntPtr[StringCount];
			ManagedStringArray = new string[StringCount];

			// Copy the unmanaged pointers in the pIntPtrArray
			Marshal.Copy(pUnmanagedStringArray, pIntPtrArray, 0, StringCount);

			// Convert the IntPtr items of the pIntPtrArray to string items of the ManagedStringArray
			for (int i = 0; i < StringCount; i++)
			{
				// Each string is copied into managed memory before its native buffer is freed. The
				// order matters, because reading after FreeCoTaskMem would touch released memory.
				ManagedStringArray[i] = Marshal.PtrToStringUni(pIntPtrArray[i]);
				// Free the allocated memory for each string
				Marshal.FreeCoTaskMem(pIntPtrArray[i]);
			}
			// Free the allocated memory for the array of pointers
			Marshal.FreeCoTaskMem(pUnmanagedStringArray);
		}

		/// <summary>
		/// Returns imagePath first, then any companion files found on disk for its format.
		/// nameWithoutExtesion keeps the trailing dot, so "disc.mds" gives "disc." and then
		/// "disc.mdf".
		/// </summary>
		public static IEnumerable<string> GetImagePartsFileNames(string imagePath)
		{
			List<string> imageFileNames = new List<string>();
			imageFileNames.Add(imagePath);
			FileInfo imageInfo = new FileInfo(imagePath);

			// Matching is case-insensitive, but companion names are always built in lower case.
			string extension = imageInfo.Extension.Replace(".", string.Empty).ToLowerInvariant();
			int nameWithoutExtesionEnd = imageInfo.FullName.Length - extension.Length;
			string nameWithoutExtesion = imageInfo.FullName.Remove(nameWithoutExtesionEnd);

			switch (extension)
			{
				case "mdf":
					if (File.Exists(nameWithoutExtesion + "mds"))
						imageFileNames.Add(nameWithoutExtesion + "mds");
					break;
				case "mds":
					if (File.Exists(nameWithoutExtesion + "mdf"))
						imageFileNames.Add(nameWithoutExtesion + "mdf");
					// Numbered parts are added from md0 upward until the first missing number, so
					// a gap stops the scan.
					if (File.Exists(nameWithoutExtesion + "md0"))
						for (int i = 0; File.Exists(nameWithoutExtesion + "md" + i); i++)
							imageFileNames.Add(nameWithoutExtesion + "md" + i);
					break;
				case "cue":
					CueFile cueFile = new CueFile();
					// The data file named inside the cue sheet is added relative to the cue's own
					// folder, and only if parsing succeeded. Its existence is not checked.
					if (cueFile.ParseCueFile(imagePath))
						imageFileNames.Add(imageInfo.Directory + @"\" + cueFile.FilePath);
					break;
				case "ape":
					if (File.Exists(nameWithoutExtesion + "cue"))
						imageFileNames.Add(nameWithoutExtesion + "cue");
					break;
				case "flac":
					if (File.Exists(nameWithoutExtesion + "cue"))
						imageFileNames.Add(nameWithoutExtesion + "cue");
					break;
				case "wav":
					if (File.Exists(nameWithoutExtesion + "cue"))
						imageFileNames.Add(nameWithoutExtesion + "cue");
					break;
				case "bin":
					if (File.Exists(nameWithoutExtesion + "cue"))
						imageFileNames.Add(nameWithoutExtesion + "cue");
					break;
				case "ccd":
					if (File.Exists(nameWithoutExtesion + "img"))
						imageFileNames.Add(nameWithoutExtesion + "img");
					if (File.Exists(nameWithoutExtesion + "sub"))
						imageFileNames.Add(nameWithoutExtesion + "sub");
					break;
				case "bwt":
					if (File.Exists(nameWithoutExtesion + "bwi"))
						imageFileNames.Add(nameWithoutExtesion + "bwi");
					if (File.Exists(nameWithoutExtesion + "bws"))
						imageFileNames.Add(nameWithoutExtesion + "bws");
					break;
				case "b6t":
					if (File.Exists(nameWithoutExtesion + "b6i"))
						imageFileNames.Add(nameWithoutExtesion + "b6i");
					if (File.Exists(nameWithoutExtesion + "b00"))
					{
						// Parts b00 to b09 are scanned first. From i = 10 the text becomes "b010",
						// so the two-digit parts b10 and up need the second loop.
						for (int i = 0; File.Exists(nameWithoutExtesion + "b0" + i); i++)
							imageFileNames.Add(nameWithoutExtesion + "b0" + i);
						if (File.Exists(nameWithoutExtesion + "b10"))
							for (int i = 10; File.Exists(nameWithoutExtesion + "b" + i); i++)
								imageFileNames.Add(nameWithoutExtesion + "b" + i);
					}
					break;
				case "b5t":
					if (File.Exists(nameWithoutExtesion + "b5i"))
						imageFileNames.Add(nameWithoutExtesion + "b5i");
					if (File.Exists(nameWithoutExtesion + "b00"))
					{
						for (int i = 0; File.Exists(nameWithoutExtesion + "b0" + i); i++)
							imageFileNames.Add(nameWithoutExtesion + "b0" + i);
						if (File.Exists(nameWithoutExtesion + "b10"))
							for (int i = 10; File.Exists(nameWithoutExtesion + "b" + i); i++)
								imageFileNames.Add(nameWithoutExtesion + "b" + i);
					}
					break;
			}
			return imageFileNames;
		}

		/// <summary>
		/// Copies extractor.exe from program directory to image directory.
		/// </summary>
		/// <param name="imageDirectory">Image directory for extractor.exe to be placed</param>
		public static bool CopyExtractor(string imageDirectory)
		{
			string extractorPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Extractor.exe";
			if (File.Exists(extractorPath))
			{
				try
				{
					File.Copy(extractorPath, imageDirectory + "Extractor.exe", true);
				}
				catch (Exception)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Treats the array as a zero-terminated UTF-16 buffer: {72, 105, 0, 88} gives "Hi", and
		/// nothing after the first zero is read.
		/// </summary>
		public static string GetStringFromUshortArray(ushort[] ushortArray)
		{
			var strBuilder = new System.Text.StringBuilder();
			foreach (var ch in ushortArray)
			{
				if (ch == 0)
					break;
				strBuilder.Append((char)ch);
			}
			return strBuilder.ToString();
		}


		// открывает указанный адрес в браузере по умолчанию (http://, mailto:// etc.)
		public static void GoUrl(Uri uri)
		{
			// OriginalString passes the text exactly as the Uri was built from it.
			GoUrl(uri.OriginalString);
		}

		public static void GoUrl(string url)
		{
			// Disposing the Process object only releases the handle; the started program keeps
			// running.
			using (Process browser = new Process())
			{
				browser.StartInfo.FileName = url;
				browser.Start();
			}
		}

		/// <summary>
		/// Создает файл с именем fileName в папке folder
		/// В случае если файл уже существует, переименует его к виду ИмяФайла (Цифра).расширение
		/// </summary>
		public static string CreateFileWithUniqueName(string folder, string fileName)
		{
			string filename = Path.GetFileNameWithoutExtension(fileName);
			string extension = Path.GetExtension(fileName);

			// The directory listing is taken once. A file appearing later is still not
			// overwritten, because FileMode.CreateNew fails and the loop moves on.
			var existingFiles = new HashSet<string>(Directory.GetFiles(folder));
			for (int i = 0; i < 9999; i++)
			{
				string filenameCandidate = i == 0 ? fileName : String.Format("{0} ({1}){2}", filename, i, extension);
				string fullPathCandidate = Path.Combine(folder, filenameCandidate);
				if (!existingFiles.Contains(fullPathCandidate))
				{
					try
					{
						new FileStream(fullPathCandidate, FileMode.CreateNew, FileAccess.Write).Close();
						return fullPathCandidate;
					}
					catch (DirectoryNotFoundException) { continue; }
					catch (DriveNotFoundException) { continue; }
					catch (IOException) { continue; }
				}
			}
			// Reached only when every candidate was taken or could not be created.
			throw new Exception("Could not create unique filename");
		}

		/// <summary>
		/// Maps a wizard type to a localization string id for its page title; types not listed
		/// return 0.
		/// </summary>
		public static int GetWizardPageNameStrigConstByWizardType(ProjectType wizardType)
		{
			switch (wizardType)
			{
				case ProjectType.BurnImage:
					return 5308;
				case ProjectType.GrabImage:
					return 8889;
				case ProjectType.CopyDisc:
					return 8194;
				case ProjectType.EraseDisc:
					return 5307;
				case ProjectType.CreateVHD:
					return 8894;
				case ProjectType.ConvertImage:
					return 5256;
				case ProjectType.BurnData:
					return 8464;
				case ProjectType.WriteProtectedData:
					return 8905;
				case ProjectType.BurnAudio:
					return 8467;
				case ProjectType.AdvancedMount:
					return 8939;
				case ProjectType.CreateRAMDisc:
					return 8741;
				case ProjectType.WriteImageUSB:
					return 8476;
				case ProjectType.CreateTrueCryptImage:
					return 8896;
                case ProjectType.WritableROM:
                    return 8906;
                case ProjectType.CreateDataImage:
					return 8890;
				case ProjectType.CreateAudioImage:
					return 8891;
				case ProjectType.EditDataImage:
					return 9055;
                case ProjectType.EditAudioImage:
                    return 9056;
                case ProjectType.ScanThisPC:
                    return 9039;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Same mapping as above, but to the ids for tab titles; 0 for any type not listed.
		/// </summary>
		public static int GetWizardTabNameStrigConstByWizardType(ProjectType wizardType)
		{
			switch (wizardType)
			{
				case ProjectType.BurnImage:
					return 9179;
				case ProjectType.GrabImage:
					return 9175;
				case ProjectType.CopyDisc:
					return 9182;
				case ProjectType.EraseDisc:
					return 9183;
				case ProjectType.CreateVHD:
					return 9184;
				case ProjectType.ConvertImage:
					return 9178;
				case ProjectType.BurnData:
					return 9180;
				case ProjectType.WriteProtectedData:
					return 9189;
				case ProjectType.BurnAudio:
					return 9181;
				case ProjectType.AdvancedMount:
					return 9174;
				case ProjectType.CreateRAMDisc:
					return 9185;
				case ProjectType.WriteImageUSB:
					return 9187;
				case ProjectType.CreateTrueCryptImage:
					return 9186;
                case ProjectType.WritableROM:
                    return 9188;
                case ProjectType.CreateDataImage:
					return 8690;
				case ProjectType.CreateAudioImage:
					return 8697;
				case ProjectType.EditDataImage:
					return 9176;
                case ProjectType.EditAudioImage:
                    return 9177;
				case ProjectType.ScanThisPC:
					return 8998;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Encodes the string's raw UTF-16 code units, two bytes per char in memory order, so "A"
		/// becomes bytes 41 00 and then "QQA=". Base64ToStr reverses this.
		/// </summary>
		public static string StrToBase64(string sText)
		{
			byte[] b = new byte[sText.Length * 2];
			System.Buffer.BlockCopy(sText.ToCharArray(), 0, b, 0, b.Length);
			return System.Convert.ToBase64String(b);
		}

		/// <summary>
		/// Expects an even byte count, as produced by StrToBase64, and rebuilds one char from each
		/// pair of bytes.
		/// </summary>
		public static string Base64ToStr(string sText)
		{
			byte[] b = System.Convert.FromBase64String(sText);
			char[] c = new char[(b.Length / 2)];
			System.Buffer.BlockCopy(b, 0, c, 0, b.Length);
			return new string(c);
		}

		/// <summary>
		/// Tries to open the file for writing and closes it at once. A missing file gives false.
		/// Any other failure, such as a sharing lock, missing rights or a read-only flag, gives
		/// true.
		/// </summary>
		public static bool IsImageInUse(string fullName)
		{
			bool result = false;
			try
			{
				using (FileStream fs = File.Open(fullName, FileMode.Open, FileAccess.Write))
				{
				}
			}
			catch (FileNotFoundException)
			{
			}
			catch (Exception)
			{
				result = true;
			}
			return result;
		}
	}

}
