using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows.Controls;
using System.Windows.Input;
using EngineLib;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Base;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>
    /// The audio project page: the engine's track list (m_AudioList, saved to an image by the audio wizards) and its
    /// rows as the grid shows them. Files are inserted where they are dropped; an audio image adds its tracks.
    /// </summary>
    internal class AudioProjectVM : DataAudioDeviceSelectionVM
    {
        public IAudioList m_AudioList;
        private object _audioDataGrid;
        private SoundPlayer _player;

        public AudioProjectVM(DTWizardBase wizard, bool isBurnMode, bool isEditMode)
            : base(wizard, isBurnMode, isEditMode)
        {
            BaseApp.daemonEngine.GetMediaManager().CreateAudioList(out m_AudioList);
            ListViewAudio = new ObservableCollection<AudioData>();
            RemoveFilesCommand = new RelayCommand<IList>(RemoveFiles);
        }

        public ObservableCollection<AudioData> ListViewAudio { get; private set; }

        /// <summary>Called with the index of each row removed.</summary>
        public System.Action<int> OnItemRemoved;

        public ICommand RemoveFilesCommand { get; private set; }

        public DataGrid AudioDataGrid
        {
            set { _audioDataGrid = value; }
        }

        public void Clear()
        {
            m_AudioList.DeleteAll();
            Reload();
        }

        /// <summary>Inserts the files at the index, or after the last row for -1 (an audio image adds its own tracks there).</summary>
        public void AddFiles(int index, StringCollection files)
        {
            IMediaManager mediaManager = BaseApp.daemonEngine.GetMediaManager();
            foreach (string file in files)
            {
                int count;
                m_AudioList.Count(out count);
                int at = index < 0 ? count : System.Math.Min(index, count);
                if (EngineHelper.IsAudioImage(file))
                {
                    mediaManager.ImportAudioList(file, m_AudioList);
                    continue;
                }
                bool supported = false;
                m_AudioList.IsFileSupported(file, ref supported);
                if (supported)
                {
                    long size;
                    m_AudioList.GetFileSize(file, out size);
                    m_AudioList.InsertFile(at, Path.GetFileNameWithoutExtension(file), file, 0, size);
                    index = at + 1;
                }
            }
            Reload();
        }

        private void RemoveFiles(IList rows)
        {
            foreach (int index in rows.OfType<AudioData>().Select(row => ListViewAudio.IndexOf(row)).Where(i => i >= 0).OrderByDescending(i => i).ToList())
            {
                m_AudioList.DeleteItem(index);
                if (OnItemRemoved != null)
                {
                    OnItemRemoved(index);
                }
            }
            Reload();
        }

        public void SelectionChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>Column 1 is the track name, column 2 its author.</summary>
        public void RenameItem(int column, int index, string value)
        {
            if (index < 0 || index >= ListViewAudio.Count)
            {
                return;
            }
            // The engine's list is what is burnt or saved, so the track takes the new text there too.
            if (column == 1)
            {
                ListViewAudio[index].Name = value;
                m_AudioList.SetTitle(index, value);
            }
            else if (column == 2)
            {
                ListViewAudio[index].Author = value;
                m_AudioList.SetAuthor(index, value);
            }
        }

        /// <summary>Orders the tracks by the column's member in its direction, moving them in the engine's list too, so each
        /// keeps its author and pause.</summary>
        public void SortItems(DataGridColumn column)
        {
            string member = column.SortMemberPath;
            System.Func<AudioData, object> key = row => typeof(AudioData).GetProperty(member)?.GetValue(row, null);
            System.Collections.Generic.List<AudioData> order = ListViewAudio.ToList();
            System.Collections.Generic.List<AudioData> sorted = (column.SortDirection == System.ComponentModel.ListSortDirection.Descending
                ? order.OrderByDescending(key) : order.OrderBy(key)).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int at = order.IndexOf(sorted[i]);
                m_AudioList.SwapElements(i, at);
                order[at] = order[i];
                order[i] = sorted[i];
            }
            Reload();
        }

        public void PlayItem(int index)
        {
            if (_player != null)
            {
                _player.Stop();
            }
            ListViewAudio.ToList().ForEach(row => row.IsPlaying = false);
            if (index >= 0 && index < ListViewAudio.Count && ListViewAudio[index].FileName.EndsWith(".wav", System.StringComparison.OrdinalIgnoreCase))
            {
                _player = new SoundPlayer(ListViewAudio[index].FileName);
                _player.Play();
                ListViewAudio[index].IsPlaying = true;
            }
        }

        /// <summary>The licence gate, as on the data project page: without the wizard's feature the operation is not started.</summary>
        public override bool MoveNextPageCommandExecute()
        {
            BaseApp.m_License.CheckLicense();
            if (!Wizard.CheckFeatureState())
            {
                return false;
            }
            return base.MoveNextPageCommandExecute();
        }

        /// <summary>Reads the rows back from the engine's list; the planned space is their total size.</summary>
        private void Reload()
        {
            ListViewAudio.Clear();
            int count;
            m_AudioList.Count(out count);
            long total = 0;
            for (int i = 0; i < count; i++)
            {
                string name, author, fileName;
                int pause;
                long size, startPos;
                m_AudioList.GetItem(i, out name, out author, out fileName, out pause, out size, out startPos);
                ListViewAudio.Add(new AudioData { Index = i + 1, Name = name, Author = author, FileName = fileName, Pause = pause.ToString(), FileSize = size, StartPos = startPos });
                total += size;
            }
            PlannedSpace = total;
            CurrentPlannedOperationFinished = false;
            OnPropertyChanged("NextIsEnabled");
        }
    }
}
