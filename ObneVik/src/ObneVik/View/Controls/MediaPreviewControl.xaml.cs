/*
 * Plays the file named by the NetDeviceCategory data context's CurrentPreviewFile in a
 * MediaElement, restarting whenever that file changes. The playback position is kept in
 * _videoPosValue. A 100 ms DispatcherTimer copies the element's position into it, and writing
 * VideoPosValue seeks the element unless the timeline slider is being dragged. Fullscreen moves
 * this same control instance out of its parent into a borderless maximized window and back, then
 * reapplies the saved position and play state. Keyboard, click and wheel handlers all route to the
 * same play/pause, fullscreen and next/previous actions.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ObneVik.Annotations;
using ObneVik.ViewModel;
using ObneVik.ViewModel.NetworkDeviceFiles.Base;

namespace ObneVik.View.Controls
{
  public partial class MediaPreviewControl : UserControl, INotifyPropertyChanged
  {
    public MediaPreviewControl()
    {
      InitializeComponent();
      // Wiring waits for Loaded because DataContext must already hold a NetDeviceCategory for the
      // cast. The volume slider is then synced to the element's 0–1 volume on a 0–100 scale.
      Loaded += (o, e) =>
      {
        var dataContext = ((NetDeviceCategory)DataContext);
        dataContext.PropertyChanged -= MediaPreviewControl_PropertyChanged;
        dataContext.PropertyChanged += MediaPreviewControl_PropertyChanged;
        sliderVolume.Value = mElement.Volume * 100;
      };
    }

    /// <summary>
    /// Non-null exactly while fullscreen is active, which is what IsFullScreenMode tests.
    /// _originalParent records where the control goes back on exit.
    /// </summary>
    private Window _fullScreenWindow;
    private DependencyObject _originalParent;

    private bool IsFullScreenMode => _fullScreenWindow != null;

    private bool _isVideoPosSliderEnabled = true;

    public bool IsVideoPosSliderEnabled
    {
      get => _isVideoPosSliderEnabled;
      set
      {
        if (value == _isVideoPosSliderEnabled)
          return;
        _isVideoPosSliderEnabled = value;
        OnPropertyChanged(nameof(IsVideoPosSliderEnabled));
      }
    }

    private DispatcherTimer timerVideoTime;
    /// <summary>
    /// Holds the intended play state even while the element is paused for a reparent, so
    /// EnterFullscreen, ExitFullscreen and MElement_MediaOpened know whether to resume.
    /// </summary>
    private bool isPlaying;

    private double _videoPosValue;
    /// <summary>
    /// Position in milliseconds. Outside writes seek the element, but timer_Tick writes the backing
    /// field directly so that polling never seeks the media back onto itself.
    /// </summary>
    public double VideoPosValue
    {
      get => _videoPosValue;
      set
      {
        if (value == _videoPosValue)
          return;
        _videoPosValue = value;
        if (!VideoPosDragging)
          mElement.Position = new TimeSpan(0, 0, 0, 0, (int)_videoPosValue);
        SetTextStatus();
        OnPropertyChanged(nameof(VideoPosValue));
      }
    }

    /// <summary>
    /// Local path last handed to playback, compared through IsSameVideo to decide whether a new
    /// preview file needs a restart.
    /// </summary>
    private string playingVideoFile;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Treats a temp copy and its final file as one video so a finished download does not restart
    /// playback. Example: "clip.mp4" and "clip.tmp5.mp4" in the same folder strip to "clip" and
    /// "clip.tmp5". The common length is 4, chars 4–7 of the longer name are ".tmp", and its length
    /// 9 exceeds 8, so the result is true. "clip.mp4" against "clip.mkv" gives false. The
    /// comparison is case-sensitive.
    /// </summary>
    private bool IsSameVideo(string fileName1, string fileName2)
    {
      // Null Parameter
      if (fileName1 == fileName2)
      {
        return true;
      }
      else if (fileName1 == null || fileName2 == null)
      {
        return false;
      }
      // Different paths
      else if (System.IO.Path.GetDirectoryName(fileName1) !=
               System.IO.Path.GetDirectoryName(fileName2))
      {
        return false;
      }
      else
      {
        string fileName1WithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileName1);
        string fileName2WithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileName2);
        // Check the same file
        int minLenght = Math.Min(fileName1WithoutExtension.Length, fileName2WithoutExtension.Length);
        if (fileName1WithoutExtension.Substring(0, minLenght) ==
            fileName2WithoutExtension.Substring(0, minLenght))
        {
          // Check what is temp file
          if (fileName2WithoutExtension.Length > minLenght + 4 &&
              fileName2WithoutExtension.Substring(minLenght, 4) == ".tmp")
          {
            return true;
          }
          if (fileName1WithoutExtension.Length > minLenght + 4 &&
              fileName1WithoutExtension.Substring(minLenght, 4) == ".tmp")
          {
            return true;
          }
        }
        return false;
      }
    }

    private void MediaPreviewControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(NetDeviceCategory.CurrentPreviewFile))
      {
        // The path is read before the null check below, so a null path leaves playingVideoFile
        // null and skips Play.
        var newFile = ((NetDeviceCategory)DataContext)?.CurrentPreviewFile?.LocalPath;

        if (!IsSameVideo(playingVideoFile, newFile))
        {
          playingVideoFile = newFile;
          if (!string.IsNullOrEmpty(playingVideoFile))
          {
            VideoPosValue = 0;
            sliderVolume.Value = mElement.Volume * 100;
            Play();
          }
        }

        // A cleared preview disables seeking, rewinds and pauses. Otherwise seeking stays disabled
        // only while the path contains ".tmp", that is, while the file is still a temp copy.
        if (((NetDeviceCategory)DataContext)?.CurrentPreviewFile == null)
        {
          IsVideoPosSliderEnabled = false;
          VideoPosValue = 0;
          StopPlay();
          return;
        }

        if (newFile != null)
          IsVideoPosSliderEnabled = newFile.IndexOf(".tmp") == -1;
      }
    }

    private void FullScreenButton_Click(object sender, RoutedEventArgs e)
    {
      if (!IsFullScreenMode)
        EnterFullscreen();
      else
        ExitFullscreen();
    }
    private void EnterFullscreen()
    {
      // Position and data context are captured first because the control is detached from its
      // parent before the new window takes it.
      var previewControlDataContext = DataContext;
      var currentVideoPosValue = _videoPosValue;
      if (isPlaying)
        mElement.Pause();

      _originalParent = Parent;
      _fullScreenWindow = new Window();
      _fullScreenWindow.Owner = DTLiteUltraBaseApp.m_MainWnd;
      // The control must be removed from its old parent before it can become the window's Content,
      // since a WPF element can have only one logical parent.
      RemoveChildHelper.RemoveChild(_originalParent, this);
      _fullScreenWindow.Content = this;
      _fullScreenWindow.WindowStyle = WindowStyle.None;
      _fullScreenWindow.WindowState = WindowState.Maximized;
      _fullScreenWindow.ResizeMode = ResizeMode.NoResize;
      _fullScreenWindow.DataContext = previewControlDataContext;
      // Restoring the window snaps it back to maximized, so fullscreen is left only through
      // ExitFullscreen.
      _fullScreenWindow.StateChanged += (o, e) => { if (_fullScreenWindow.WindowState == WindowState.Normal) _fullScreenWindow.WindowState = WindowState.Maximized;};
      // Keys are hooked on the window itself so that Escape and the other shortcuts still reach
      // UserControl_PreviewKeyDown in fullscreen.
      _fullScreenWindow.PreviewKeyDown += UserControl_PreviewKeyDown;
      // Closing the window by other means still returns the control through ExitFullscreen.
      _fullScreenWindow.Closing += (o, e) =>
      {
        if (Parent == o)
        {
          e.Cancel = true;
          Dispatcher.BeginInvoke(new Action(() => { if (_fullScreenWindow == o) ExitFullscreen(); }));
        }
      };

      ((NetDeviceCategory)DataContext)?.OpenedDialogs?.Add(_fullScreenWindow);
      _fullScreenWindow.Show();
      ThemeManager.Instance.SetDarkTheme();
      Grid.SetRow(mediaGrid, 0);
      // A large row span lets the media grid cover every row of the main grid. ExitFullscreen
      // resets it to row 1 with a span of 1.
      Grid.SetRowSpan(mediaGrid, 99);
      Focus();
      Keyboard.Focus(this);
      ((NetDeviceCategory)DataContext).IsFullScreenMode = true;

      mainGrid.Background = new SolidColorBrush(Color.FromRgb(0, 0, 0));

      topNavigation.SetResourceReference(BackgroundProperty, nameof(ThemeManager.FullScreenBackgroundColor));
      bottomNavigation.SetResourceReference(BackgroundProperty, nameof(ThemeManager.FullScreenInvertedBackgroundColor));

      // Need when switch preview control (not the same control)
      mElement.Position = new TimeSpan(0, 0, 0, 0, (int)currentVideoPosValue);
      if (isPlaying)
        mElement.Play();
    }
    private void ExitFullscreen()
    {
      var currentVideoPosValue = _videoPosValue;
      var parent = Parent;
      if (isPlaying)
        mElement.Pause();
      // The control is detached before the window closes so that it can be put back into
      // _originalParent.
      RemoveChildHelper.RemoveChild(parent, this);
      ((NetDeviceCategory)DataContext).OpenedDialogs.Remove(_fullScreenWindow);
      _fullScreenWindow.Close();
      _fullScreenWindow = null;
      ThemeManager.Instance.SetCurrentTheme();
      RemoveChildHelper.AddToParent(this, _originalParent);
      Grid.SetRow(mediaGrid, 1);
      Grid.SetRowSpan(mediaGrid, 1);
      ((NetDeviceCategory)DataContext).IsFullScreenMode = false;

      mainGrid.SetResourceReference(BackgroundProperty, nameof(ThemeManager.BackgroundColor));
      topNavigation.SetResourceReference(BackgroundProperty, nameof(ThemeManager.BackgroundColor));
      bottomNavigation.SetResourceReference(BackgroundProperty, nameof(ThemeManager.BackgroundColor));

      // Need when switch preview control (not the same control)
      mElement.Position = new TimeSpan(0, 0, 0, 0, (int)currentVideoPosValue);
      if (isPlaying)
        mElement.Play();
    }

    private void CloseMediaPreview_Click(object sender, RoutedEventArgs e)
    {
      if (_fullScreenWindow != null)
        ExitFullscreen();
    }
    
    /// <summary>
    /// Reads the element's current play state by reflection on its private _helper and
    /// _currentState fields. PlayPause_Click uses the result to pick between play and pause.
    /// </summary>
    public MediaState GetMediaState(MediaElement myMedia)
    {
      object helper = typeof(MediaElement).GetField("_helper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(myMedia);
      return (MediaState)helper.GetType().GetField("_currentState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(helper);

    }

    private void PlayPause_Click(object sender, RoutedEventArgs e)
    {
      if (GetMediaState(mElement) == MediaState.Play)
      {
        StopPlay();
      } else
      {
        Play();
      }
    }

    private void Play()
    {
      mElement.Play();
      // Seeking right after Play restarts from the stored position rather than wherever the
      // element last stopped.
      mElement.Position = new TimeSpan(0, 0, 0, 0, (int)_videoPosValue);

      // StartTimer succeeds only once the duration is known and no timer exists, so the pause icon
      // is shown only then. MElement_MediaOpened calls Play again to cover the case where the
      // media had not opened yet.
      if (StartTimer())
      {
        PlayPauseButton.Source = Application.Current.TryFindResource("NetDeviceMediaControlPause") as ImageSource;
      }

      isPlaying = true;
    }

    private void StopPlay()
    {
      StopTimer();
      mElement.Pause();

      PlayPauseButton.Source = Application.Current.TryFindResource("NetDeviceMediaControlPlay") as ImageSource;

      isPlaying = false;
    }

    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // Maps the 0–100 slider onto MediaElement's 0–1 volume, e.g. 50 becomes 0.5.
      mElement.Volume = sliderVolume.Value / 100;
    }

    private void MElement_MediaOpened(object sender, RoutedEventArgs e)
    {
      if (mElement.NaturalDuration.HasTimeSpan)
      {
        sliderPlayPos.Maximum = mElement.NaturalDuration.TimeSpan.TotalMilliseconds;
        // Need when switch preview control (not the same control)
        mElement.Position = new TimeSpan(0, 0, 0, 0, (int)_videoPosValue);
        // Play is repeated here because earlier calls could not start the timer before the
        // duration was known.
        if (isPlaying)
          Play();
      }
    }

    private bool StartTimer()
    {
      if (mElement.NaturalDuration.HasTimeSpan && timerVideoTime == null)
      {
        // The slider range is the duration in milliseconds, matching VideoPosValue; a 90-second
        // file gives a maximum of 90000.
        sliderPlayPos.Maximum = mElement.NaturalDuration.TimeSpan.TotalMilliseconds;
        timerVideoTime = new DispatcherTimer();
        timerVideoTime.Interval = TimeSpan.FromSeconds(.1);
        timerVideoTime.Tick += timer_Tick;
        timerVideoTime.Start();

        return true;
      }
      return false;
    }

    private void MElement_MediaEnded(object sender, RoutedEventArgs e)
    {
      StopPlay();
      VideoPosValue = 0;
    }

    private void StopTimer()
    {
      if (timerVideoTime != null)
      {
        timerVideoTime.Stop();
        // Nulling the timer lets a later StartTimer create a fresh one.
        timerVideoTime = null;
      }
    }

    private void timer_Tick(object sender, EventArgs e)
    {
      try
      {
        if (mElement.NaturalDuration.TimeSpan.TotalMilliseconds > 0)
        {
          // Positions of 0 are skipped, and so are updates during a drag, so the slider thumb is
          // not pulled from under the user.
          if (mElement.Position.TotalMilliseconds > 0 && !VideoPosDragging)
          {
            _videoPosValue = mElement.Position.TotalMilliseconds;
            SetTextStatus();
            OnPropertyChanged(nameof(VideoPosValue));
          }
        }
      } catch(Exception)
      {

      }
    }

    private void SetTextStatus()
    {
      try
      {
        TimeSpan actual = new TimeSpan(0, 0, 0, 0, (int)VideoPosValue);

        //It doesn't matter how many days hours minutes has the video length.
        lblProgressStatus.Text = actual.ToString(@"hh\:mm\:ss");
        lblProgressAll.Text = mElement.NaturalDuration.TimeSpan.ToString(@"hh\:mm\:ss");
      }
      catch(Exception)
      {

      }
    }

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }


    private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape && IsFullScreenMode)
      {
        ExitFullscreen();
      }

      if (e.Key == Key.Space)
      {
        // Space toggles playback only for non-image previews, and only when the play/pause button
        // has focus. A null preview file counts as an image, so nothing happens.
        if (!(((NetDeviceCategory)DataContext).CurrentPreviewFile?.IsImagePreview ?? true) && System.Windows.Input.Keyboard.FocusedElement == PlayPauseButton)
        {
          PlayPause_Click(sender, null);
        }
      }

      if (e.Key == Key.F)
      {
        FullScreenButton_Click(sender, null);
      }

      if (e.Key == Key.Right)
      {
        if (((NetDeviceCategory)DataContext).NextFilePreviewCommand.CanExecute(null))
          ((NetDeviceCategory)DataContext).NextFilePreviewCommand.Execute(null);
      }

      if (e.Key == Key.Left)
      {
        if (((NetDeviceCategory)DataContext).PrevFilePreviewCommand.CanExecute(null))
          ((NetDeviceCategory)DataContext).PrevFilePreviewCommand.Execute(null);
      }
    }

    private void MElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Each click toggles playback. On a double click the second click toggles it back, so the
      // play state is unchanged and the view then switches fullscreen mode.
      PlayPause_Click(sender, null);

      if (e.ClickCount == 2)
      {
        FullScreenButton_Click(e, null);
        e.Handled = true;
      }
    }

    private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
    {
      // Wheel up (positive Delta) steps to the previous file; wheel down steps to the next.
      if (e.Delta > 0)
      {
        if (((NetDeviceCategory)DataContext).PrevFilePreviewCommand.CanExecute(null))
          ((NetDeviceCategory)DataContext).PrevFilePreviewCommand.Execute(null);
      } else
      {
        if (((NetDeviceCategory)DataContext).NextFilePreviewCommand.CanExecute(null))
          ((NetDeviceCategory)DataContext).NextFilePreviewCommand.Execute(null);
      }
    }

    /// <summary>
    /// While true, the VideoPosValue setter does not seek and timer_Tick does not overwrite the
    /// position. Only one seek is made, on drag completion.
    /// </summary>
    private bool VideoPosDragging = false;

    private void SliderPlayPos_DragStarted(object sender, DragStartedEventArgs e)
    {
      VideoPosDragging = true;
    }

    private void SliderPlayPos_DragCompleted(object sender, DragCompletedEventArgs e)
    {
      VideoPosDragging = false;

      
      mElement.Position = new TimeSpan(0, 0, 0, 0, (int)_videoPosValue);
    
    }

    private void MediaImage_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // Unlike the media element, a single click on the image does nothing; only a double click
      // toggles fullscreen.
      if (e.ClickCount == 2)
      {
        FullScreenButton_Click(e, null);
        e.Handled = true;
      }
    }
  }
}
