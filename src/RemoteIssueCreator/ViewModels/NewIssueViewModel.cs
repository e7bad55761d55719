/*
 * A WPF view model for a dialog that writes either a new issue or, when an existing issue is
 * passed in, a comment on it, and posts it through the issue manager. In new-issue mode it
 * attaches the application settings and the debug logs for the incident date, and changing the
 * date swaps that log attachment. CreateClick blocks the commands and window closing through
 * IsCreating and CanCloseWindow while CreateAsync asks about disk speed, archives the attachments
 * on a background task, checks the total size and posts. Archives built for attachments are
 * deleted from disk when the window closes.
 */
using CommonUtils.Log.Helpers;
using Microsoft.Win32;
using RemoteIssueCreator.DjinDataProvider;
using RemoteIssueCreator.IssueManager;
using RemoteIssueCreator.ObjectModel;
using RemoteIssueCreator.Properties;
using RemoteIssueCreator.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WpfUtils.Converters;
using WpfUtils.Notifiers;
using WpfUtils.Windows.BaseViewModels;
using WpfUtils.Windows.Helpers;

namespace RemoteIssueCreator.ViewModels
{
  public sealed class NewIssueViewModel : BaseWindowViewModel
  {
    /// <summary>
    /// The limit is given in megabytes and compared in bytes: 600 * 1024 * 1024 = 629,145,600,
    /// which still fits in an int.
    /// </summary>
    private const int MAX_ATTACHMENT_SIZE_MB = 600;

    private readonly IRemoteIssueManager _issueManager;
    private readonly IDjinDataProvider _djinDataProvider;

    private string _titleText;
    private DateTime _incidentDateTime = DateTime.Now;
    private string _bodyText;
    private readonly int? _issueId;
    private string _additionalFilesTextInfo;

    /// <summary>
    /// Remembers the log attachment added for the current incident date, so RefreshLogAttachments
    /// can remove it before adding the one for a new date.
    /// </summary>
    private AttachmentInfo _logOnIncidentDate;

    private Window _currentWindow;

    private bool _isCreating;

    public override string WindowTitle { get; set; }

    public ICommand CreateCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand AddAttachmentCommand { get; }
    public ICommand AddStandardAttachmentsViewCommand { get; }
    public ICommand RemoveSelectedAttachmentCommand { get; }
    public ICommand RemoveAllAttachmentsCommand { get; }

    public ObservableCollection<AttachmentInfo> AttachedFiles { get; } = new ObservableCollection<AttachmentInfo>();

    public bool CommentMode { get; }

    public Window MainWindow { get; set; }

    public override Window CurrentWindow
    {
      get => _currentWindow;
      // Moves the Closing handler from the old window to the new one, so a replaced window no
      // longer deletes archives and the handler is never attached twice.
      set
      {
        if (_currentWindow != null)
          _currentWindow.Closing -= NewIssueViewModel_OnClosedWindow;
        _currentWindow = value;
        if (_currentWindow != null)
          _currentWindow.Closing += NewIssueViewModel_OnClosedWindow;
      }
    }

    public NewIssueViewModel(IRemoteIssueManager issue_manager, IDjinDataProvider djin_data_provider, IssueInfo issue_info = null)
    {
      _issueManager = issue_manager ?? throw new ArgumentNullException(nameof(issue_manager));
      _djinDataProvider = djin_data_provider ?? throw new ArgumentNullException(nameof(djin_data_provider));
      CommentMode = issue_info != null;

      // Every command is disabled while IsCreating is true, so attachments and text cannot change
      // during archiving and posting.
      CreateCommand = new RelayCommand(CreateClick, () => !IsCreating && CanCreate);
      CancelCommand = new RelayCommand(CancelClick, () => !IsCreating);
      AddAttachmentCommand = new RelayCommand(x => AddAttachment(), x => !IsCreating);
      AddStandardAttachmentsViewCommand = new RelayCommand(ShowAddStandardAttachmentsView, () => !IsCreating);
      // The parameter is cast with "as", so anything that is not an AttachmentInfo becomes null
      // and cannot be removed.
      RemoveSelectedAttachmentCommand = new RelayCommand(x => RemoveAttachment(x as AttachmentInfo), x => CanRemoveAttachment(x as AttachmentInfo) && !IsCreating);
      RemoveAllAttachmentsCommand = new RelayCommand(x => AttachedFiles.Clear(), x => AttachedFiles.Any() && !IsCreating);

      if (CommentMode)
      {
        if (issue_info == null)
          return;

        WindowTitle = Resources.NewIssueView_CommentWindowTitle;
        // Prefills the title as "#id - title", for example "#42 - Crash", which also makes
        // CanCreate true.
        TitleText = $"#{issue_info.Id} - {issue_info.Title}";
        _issueId = issue_info.Id;
      }
      else
      {
        WindowTitle = Resources.NewIssueView_NewWindowTitle;
        AttachedFiles.Add(new AttachmentInfo(Resources.ApplicationSettings, Resources.SettingsZip, _djinDataProvider.GetSettings()));
        // Adds the log attachment for the default incident date, which is the time the view model
        // was created.
        RefreshLogAttachments();
      }
    }

    public string TitleText
    {
      get => _titleText;
      set
      {
        _titleText = value;
        OnPropertyChanged();
      }
    }

    public DateTime IncidentDateTime
    {
      get => _incidentDateTime;
      set
      {
        // An unchanged date returns early, so the log attachment is not rebuilt.
        if (value.Equals(_incidentDateTime))
          return;

        _incidentDateTime = value;
        OnPropertyChanged();
        RefreshLogAttachments();
      }
    }

    public string BodyText
    {
      get => _bodyText;
      set
      {
        _bodyText = value;
        OnPropertyChanged();
      }
    }

    public string AdditionalFilesTextInfo
    {
      get => _additionalFilesTextInfo;
      set
      {
        _additionalFilesTextInfo = value;
        OnPropertyChanged();
      }
    }

    public bool CanCreate => !string.IsNullOrEmpty(TitleText);

    public Visibility DateVisibility => CommentMode ? Visibility.Collapsed : Visibility.Visible;

    public bool IsCreating
    {
      get => _isCreating;
      set
      {
        if (value == _isCreating)
          return;

        _isCreating = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Closing is blocked before the await and allowed again after it, so the window stays open
    /// while the issue is being built and posted.
    /// </summary>
    private async void CreateClick()
    {
      if (IsCreating)
        return;

      CanCloseWindow = false;
      IsCreating = true;
      // IsCreating is already true here, so the info line shows the "creating" text instead of the
      // file summary.
      UpdateAdditionalFilesTextInfo();

      await CreateAsync();

      IsCreating = false;
      CanCloseWindow = true;
      UpdateAdditionalFilesTextInfo();
    }

    private void CancelClick()
    {
      if (IsCreating)
        return;

      Dispose();
    }

    /// <summary>
    /// Deletes archives that ArchiveAttachments created for MustBeArchived entries. A failed delete
    /// is only logged, so closing goes on. ToList takes a snapshot of the paths before any file is
    /// deleted.
    /// </summary>
    private void NewIssueViewModel_OnClosedWindow(object sender, CancelEventArgs e)
    {
      // remove archived attachments
      foreach (var full_path in AttachedFiles.Where(x => x.MustBeArchived && !string.IsNullOrEmpty(x.FilePath)).Select(x => x.FilePath).ToList())
      {
        try
        {
          File.Delete(full_path);
        }
        catch (Exception ex)
        {
          AppModel.DebugLog?.Info("NewIssueViewModel_OnClosedWindow fault", ExceptionExpander.Expand(ex));
        }
      }
    }

    /// <summary>
    /// Runs on a worker thread. It builds each archive from ArchiveContent and stores its path and
    /// size. When no path comes back, Size keeps its earlier value.
    /// </summary>
    private static void ArchiveAttachments(IEnumerable<AttachmentInfo> attachments, bool speed_limit_mode)
    {
      foreach (var vm_attached_file in attachments)
      {
        if (!vm_attached_file.MustBeArchived)
          continue;

        vm_attached_file.FilePath = DjinDataProvider.DjinDataProvider.CreateArchiveFromMap(vm_attached_file.FileName, vm_attached_file.ArchiveContent, speed_limit_mode);
        if (vm_attached_file.FilePath != null)
          vm_attached_file.Size = new FileInfo(vm_attached_file.FilePath).Length;
      }
    }

    private async Task CreateAsync()
    {
      // If the user is not logged in, an information message is shown and nothing is posted.
      if (!_issueManager.Logged)
      {
        MessageBox.Show(Resources.NewIssueView_MB_NeedToLogin, Resources.MB_Title_Information, MessageBoxButton.OK, MessageBoxImage.Information);
        return;
      }

      IsCreating = true;
      var body = BodyText;
      if (!CommentMode)
      {
        var app_info = _djinDataProvider.GetAppInfo();
        // Only new issues get the application info header placed before the user's text.
        body = string.Format(Resources.IssueHeaderText, app_info.AppName, app_info.AppVersion, app_info.LicenceInfo, app_info.RootPath, app_info.WorkStation) + BodyText;
      }

      var issue = new IssueMessage
      {
        Id = _issueId,
        Title = TitleText,
        Body = body
      };

      try
      {
        // Yes turns the disk speed limit on, No turns it off, and Cancel (the default button)
        // stops before any archive is built.
        var result = MessageBox.Show(Resources.MB_Text_DiskAccessSpeedChoose, Resources.MB_Title_DiskAccessSpeedChoose, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
        if (result == MessageBoxResult.Cancel)
          return;

        var speed_limit_enabled = result == MessageBoxResult.Yes;

        await Task.Run(() => ArchiveAttachments(AttachedFiles, speed_limit_enabled));

        issue.AttachedFiles = AttachedFiles.ToList();

        // The size is checked after archiving because archive sizes are only known then. For
        // example, attachments of 400 MB and 250 MB sum to 650 MB, which is over 600 MB, so the
        // issue is not posted.
        if (AttachedFiles.Sum(x => x.Size) > MAX_ATTACHMENT_SIZE_MB * 1024 * 1024)
        {
          MessageBox.Show(string.Format(Resources.NewIssueView_MB_MaxSize, MAX_ATTACHMENT_SIZE_MB), Resources.MB_Title_Error, MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }

        var issue_posted = false;
        // The manager call runs off the UI thread. A false result is reported as a failed server
        // connection.
        await Task.Run(() => issue_posted = _issueManager.TryWriteNewIssue(issue));
        if (!issue_posted)
        {
          MessageBox.Show(Resources.MB_FailedToConnectToServer, Resources.MB_Title_Error, MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }
      }
      catch (Exception ex)
      {
        // Any exception is shown as a creation error and logged. The window stays open so the user
        // can try again.
        MessageBox.Show(CommentMode ? Resources.ErrorWhileCommentCreation : Resources.ErrorWhileIssueCreation, Resources.MB_Title_Error, MessageBoxButton.OK, MessageBoxImage.Error);
        AppModel.DebugLog?.Error("Create new issue fault", ExceptionExpander.Expand(ex));
        return;
      }

      if (CurrentWindow != null)
      {
        // CanCloseWindow must be true before Close, because CreateClick only sets it back after
        // this method returns.
        CanCloseWindow = true;
        // DialogResult true tells the code that opened this window that the issue or comment was
        // posted.
        CurrentWindow.DialogResult = true;
        CurrentWindow.Close();
      }
    }

    private void ShowAddStandardAttachmentsView()
    {
      var view = new AttachStandardFilesView();
      var vm = new AttachStandardFilesViewModel(_djinDataProvider);
      var window = WindowBuilder.BuildWindow(view, view.GetType(), vm.WindowTitle, true);

      // Attachments are merged only when the modal view returns true. Cancelling or closing it
      // leaves the list unchanged.
      if (!WindowShowHelper.ShowModal(vm, window, CurrentWindow).GetValueOrDefault())
        return;

      // copy attachments
      foreach (var vm_attached_file in vm.AttachedFiles)
      {
        // An attachment whose ViewName is already in the list is skipped, so standard files are
        // never added twice.
        if (AttachedFiles.All(x => x.ViewName != vm_attached_file.ViewName))
          AttachedFiles.Add(vm_attached_file);
      }

      // Adds the incident-date log again if the merge did not already bring in an entry with the
      // same name.
      RefreshLogAttachments();
    }

    /// <summary>
    /// Files are checked in the order they were selected against a running total. The first file
    /// that would pass the limit shows the message and stops the loop, while files before it stay
    /// attached. For example, with 500 MB already attached, picking 80 MB and then 50 MB adds the
    /// first and stops at the second.
    /// </summary>
    private void AddAttachment()
    {
      try
      {
        var dlg = new OpenFileDialog { Multiselect = true };
        if (!dlg.ShowDialog().GetValueOrDefault())
          return;

        var total_size = AttachedFiles.Sum(x => x.Size);
        foreach (var file_path in dlg.FileNames)
        {
          var file_size = new FileInfo(file_path).Length;
          if (total_size + file_size > MAX_ATTACHMENT_SIZE_MB * 1024 * 1024)
          {
            MessageBox.Show(string.Format(Resources.NewIssueView_MB_MaxSize, MAX_ATTACHMENT_SIZE_MB), Resources.MB_Title_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            break;
          }

          total_size += file_size;

          // A path that is already attached is not added again.
          if (!AttachedFiles.Any(x => x.FilePath == file_path))
            AttachedFiles.Add(new AttachmentInfo(Path.GetFileName(file_path), Path.GetFileName(file_path), Path.GetFullPath(file_path), file_size));
        }

        UpdateAdditionalFilesTextInfo();
      }
      catch (Exception ex)
      {
        AppModel.DebugLog?.Error("AddAttachment fault", ExceptionExpander.Expand(ex));
      }
    }

    private bool CanRemoveAttachment(AttachmentInfo attachment_info)
    {
      // Gives false for null and for items that are not in the list.
      return attachment_info != null && AttachedFiles.Contains(attachment_info);
    }

    private void RemoveAttachment(AttachmentInfo attachment_info)
    {
      if (CanRemoveAttachment(attachment_info))
        AttachedFiles.Remove(attachment_info);
    }

    private void UpdateAdditionalFilesTextInfo()
    {
      // While creating, the info line shows a status message. Otherwise it shows the file count
      // and total size, or an empty string when there are no attachments.
      if (IsCreating)
        AdditionalFilesTextInfo = CommentMode ? Resources.NewIssueView_CreatingComment : Resources.NewIssueView_CreatingIssue;
      else
      {
        var sum = FileSizeToStringConverter.ConvertSize(AttachedFiles.Sum(x => x.Size));
        AdditionalFilesTextInfo = AttachedFiles.Any() ? string.Format(Resources.NewIssueView_FilesTextInfo, AttachedFiles.Count, sum) : string.Empty;
      }
    }

    /// <summary>Обновляет прикрепленные к заявке файлы в соответствии с выбранной датой</summary>
    public void RefreshLogAttachments()
    {
      // On the first call the field is still null, so nothing is removed.
      AttachedFiles.Remove(_logOnIncidentDate);

      // The same yyyy-MM-dd text is used in both the display name and the archive name.
      var date = IncidentDateTime.ToString("yyyy-MM-dd");
      _logOnIncidentDate = new AttachmentInfo(
                                              string.Format(Resources.LogsOnDate, date),
                                              string.Format(Resources.LogsOnDateZip, date),
                                              _djinDataProvider.GetDebugLogs(IncidentDateTime));
      // Skipped when an entry with the same display name is already attached, for example one
      // added from the standard attachments view.
      if (AttachedFiles.All(x => x.ViewName != _logOnIncidentDate.ViewName))
        AttachedFiles.Add(_logOnIncidentDate);
    }

    protected override void Dispose(bool disposing)
    {
      // Only explicit disposal closes the window. CancelClick depends on this to close the dialog.
      if (!disposing)
        return;

      CurrentWindow?.Close();
    }
  }
}
