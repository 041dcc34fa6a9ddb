/*
 * Gates the program with a per-machine licence stored under HKEY_CURRENT_USER, and groups media
 * files by their Author property. LicManage names its registry subkey and values with MD5 hashes
 * of the system-drive serial, a purpose word and fixedAppCode. confirmLicence reads those values
 * to choose evaluation, expiry or full licence, and LicenceView writes them through registLic once
 * the typed key matches. FolderViewModel keeps SearchedFolder entries that all share one directory
 * list and run shell searches over it. ClipDrop tags dropped videos with the selected author on a
 * worker thread, while NewAuthor and FolderSelect add entries and edit the shared directories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;

using System.Web.Security;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;


using System.Management;


namespace AlvoTec
{
   /// <summary>
   /// LicenceView.xaml の相互作用ロジック
   /// </summary>
   public partial class LicenceView : Window
   {
       /// <summary>
       /// Drive serial supplied by the caller; the licence hash is keyed on it, so confirmLicence
       /// must later be given the same serial to find what this dialog stores.
       /// </summary>
       private string serial;
       public LicenceView(string ser)
       {
           serial = ser;
           InitializeComponent();
       }

       /// <summary>
       /// The typed text must equal fixedKeyCode exactly, with case and surrounding spaces
       /// significant. On a mismatch the message overwrites the input, so the user has to clear it
       /// before retyping.
       /// </summary>
       private void OkButton_Click(object sender, RoutedEventArgs e)
       {
           string key = LicenseTextBox.Text;
           if (key == LicManage.fixedKeyCode)
           {
               LicManage.registLic(serial, key);
               this.DialogResult = true;
           }
           else
           {
               LicenseTextBox.Text = "Wrong LicenseNumber";
           }
       }

       private void CancelButton_Click(object sender, RoutedEventArgs e)
       {
           this.DialogResult = false;
       }
   }






    /// <summary>
    /// Every registry name and stored value here comes from getPhrase, so the serial, the purpose
    /// word and fixedAppCode must stay unchanged for earlier registrations to keep being found.
    /// </summary>
    internal static class LicManage
    {

        /// <summary>
        /// Walks WMI from each physical disk through its partitions to its logical disks and
        /// returns the serial of the disk that holds "C:". It returns null when no logical disk
        /// reports that exact DeviceID.
        /// </summary>
        public static string getDriveCSerial()
        {
            string instance = @"\\.\ROOT\cimv2";
            string Win32_DiskDrive = "Win32_DiskDrive";
            string drivecSerial=null;
            ManagementClass disks = new ManagementClass(instance + ":" + Win32_DiskDrive);
            foreach (ManagementObject disk in disks.GetInstances())
            {
                // Read before descending, because the match is only found two loops deeper and
                // must return the serial of the disk that contains it.
                drivecSerial = (string)disk["SerialNumber"];
                ManagementObjectCollection partitions = disk.GetRelated("Win32_DiskPartition");
                foreach (ManagementObject partition in partitions)
                {
                    ManagementObjectCollection logicalDisks = partition.GetRelated("Win32_LogicalDisk");
                    foreach (ManagementObject logicalDisk in logicalDisks)
                    {
                        string driveLetter=null;
                        driveLetter = (string)logicalDisk["DeviceID"];
                        if (driveLetter == "C:")
                        {
                            string serial = drivecSerial;
                            return serial;
                        }
                    }
                }
            }
            return null;
        }


        public static string fixedAppCode = "ArtistFolder";
        public static string fixedKeyCode = "LICENSE_KEY_PLACEHOLDER";
        public enum MyConfirmResult
        {
            Evaluation,
            Expired,
            Ok
        }


        /// <summary>
        /// Concatenates serial, key and fixedAppCode and returns the MD5 digest as a hex string.
        /// Each purpose word yields a different name: "entry" for the subkey, "data" and "date" for
        /// value names, and a licence key for the stored value.
        /// </summary>
        public static string getPhrase(string serial, string key)
        {
            string str;
            string pw;
            str = serial + key + fixedAppCode;
            pw = FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5");
            return pw;
        }

        /// <summary>
        /// Starts from Expired and only upgrades the result. A stored "data" value means a
        /// registration exists, so the trial date is never consulted; otherwise the trial timestamp
        /// decides.
        /// </summary>
        public static MyConfirmResult confirmLicence(string serial)
        {
            MyConfirmResult res=MyConfirmResult.Expired;
            const int evalday=14;
            string enc = getPhrase(serial, "entry");
            RegistryKey r=null;
            // CreateSubKey opens the subkey or creates it, so the first check on a machine leaves
            // an empty subkey behind.
            r = Registry.CurrentUser.CreateSubKey("Software\\"+enc);
            string enc2 = getPhrase(serial, "data");
            string registed=(string)r.GetValue(enc2);
            if (registed == null)
            {
                string encDate = getPhrase(serial, "date");
                object o = r.GetValue(encDate);
                long int64;

                DateTime now = DateTime.Now;
                if (o == null)
                {//未登録、新規の日時更新
                    // First run on this serial: the current local time is stored as a ToBinary
                    // QWord, and the trial starts now.
                    int64 = now.ToBinary();
                    r.SetValue(encDate, int64, RegistryValueKind.QWord);
                    res = MyConfirmResult.Evaluation;
                }
                else
                {//既に登録あり、日時の妥当性検査
                    // A value written as a QWord comes back boxed as a long, which this cast
                    // unboxes.
                    int64 = (long)o;
                    DateTime before = DateTime.FromBinary(int64);
                    TimeSpan period = new TimeSpan(evalday, 0, 0, 0);
                    // Example: stored at noon on day 1, checked at noon on day 15, the gap is
                    // exactly 14 days and is accepted; a minute later it is Expired. A negative
                    // gap, from a clock set earlier than the stored time, is also Expired.
                    if (now - before <= period && now - before >= new TimeSpan(0))
                    {//妥当な場合、評価中OKとする
                        res = MyConfirmResult.Evaluation;
                    }
                }
            }
            else
            {
                // A stored value only counts as Ok when it equals the hash made from fixedKeyCode;
                // any other stored value yields Expired.
                string registkey = getPhrase(serial, fixedKeyCode);
                if (registed == registkey)
                {
                    res = MyConfirmResult.Ok;
                }
            }
            return res;
        }

        /// <summary>
        /// Stores the hash of lic under the "data" name in the same subkey confirmLicence reads.
        /// From then on confirmLicence compares hashes and ignores the trial date.
        /// </summary>
        public static void registLic(string serial, string lic)
        {
            string enc = getPhrase(serial, "entry");
            RegistryKey r = Registry.CurrentUser.CreateSubKey("Software\\" + enc);
            string key = getPhrase(serial, lic);
            string enc2 = getPhrase(serial, "data");
            r.SetValue(enc2, key);
        }
    }

    /// <summary>
    /// newauthor.xaml の相互作用ロジック
    /// </summary>
    public partial class NewAuthor : Window
    {
        private FolderViewModel fvm;
        public NewAuthor(FolderViewModel f)
        {
            fvm = f;
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers AddNewAuthor, whose single-argument overload runs a shell
            // search before returning.
            this.Cursor = Cursors.Wait;
            fvm.AddNewAuthor(NewAuthorTextBox.Text);
            this.Cursor = null;
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }

    /// <summary>
    /// clipdrop.xaml の相互作用ロジック
    /// </summary>
    public partial class ClipDrop : Window
    {
        private FolderViewModel fvm;
        /// <summary>
        /// Static, so drops made through any ClipDrop instance take turns updating the file lists.
        /// </summary>
        private static readonly object authorFilesLock = new object();
        /// <summary>
        /// While true, Window_Closing cancels every close, so the window can only be hidden. The
        /// owner must set it false before closing it for good.
        /// </summary>
        public bool prohibitClose = true;
        public ClipDrop(FolderViewModel f)
        {
            fvm = f;
            InitializeComponent();
            this.DataContext = fvm;
        }

       /// <summary>
       /// A copy effect is shown only when an author is selected and every dropped path ends in
       /// .mp4, .wmv or .avi, compared in lower case. One other file makes the whole drop refused.
       /// </summary>
       private void StackPanelToAdd_PreviewDragOver(object sender, DragEventArgs e)
       {
           string[] filepaths = (string[])e.Data.GetData(DataFormats.FileDrop, false);

           if ((myCombo.SelectedIndex != -1) && e.Data.GetDataPresent(DataFormats.FileDrop, true))
           {
               bool ok = true;
               foreach (string str in filepaths)
               {
                   string ext = System.IO.Path.GetExtension(str).ToLower();
                   if (ext != ".mp4" && ext != ".wmv" && ext != ".avi")
                   {
                       ok = false;
                   }
               }
               if (ok)
               {
                   e.Effects = DragDropEffects.Copy;
               }
               else
               {
                   e.Effects = DragDropEffects.None;
               }
           }
           else
           {
               e.Effects = DragDropEffects.None;
           }
           e.Handled = true;
       }

       private void StackPanelToAdd_Drop(object sender, DragEventArgs e)
       {
           if (myCombo.SelectedIndex != -1)
           {
               // The combo's selected index is used directly as an index into
               // CurrentSearchedFolder.
               SearchedFolder sf = fvm.CurrentSearchedFolder[myCombo.SelectedIndex];
               string author = sf.AuthorName;
               string[] array = (string[])e.Data.GetData(DataFormats.FileDrop);

               // Tagging runs on a new thread so the drop returns at once. The author name and
               // index are captured now, so a later change of selection does not affect this
               // batch.
               Thread t = new Thread(DoWork);
               t.Start(new AddAuthorParams(author, array, this, myCombo.SelectedIndex));
           }
       }
       /// <summary>
       /// Handles files one at a time: it writes the author tag, then appends the path to that
       /// entry's list. The extensions are not checked again here; only the drag-over check filters
       /// them.
       /// </summary>
       public static void DoWork(object data)
       {
           AddAuthorParams pr = (AddAuthorParams)data;
           foreach (string x in pr.FilesToAdd)
           {
               //個別処理
               if (x.ToLower().EndsWith(".avi", true, null))
               {//avi形式ならmp3infpで扱う
                   try
                   {
                       // A missing mp3infp library surfaces as DllNotFoundException. The catch
                       // then shows the hint for each such file and skips it, so the file is
                       // neither tagged nor listed.
                       Mp3Infp.Load(IntPtr.Zero, x);

                   }
                   catch (DllNotFoundException)
                   {
                       MessageBox.Show("mp3infp.dllをArtistShelfフォルダに置くか、mp3infpをインストールするとAVIも扱えます", "Hint");
                       continue;
                   }

                   // The IART tag is written only when mp3infp recognises the file as AVI. Other
                   // .avi files are still appended below without a tag.
                   Mp3Infp.MediaFileType type = Mp3Infp.GetFileType();
                   if (type == Mp3Infp.MediaFileType.AVI)
                   {
                       Mp3Infp.SetValue("IART", pr.NewAuthorText);
                       Mp3Infp.Save(x);
                   }
               }
               else
               {//動画音楽ファイルを扱う場合
                   ShellObject so = ShellObject.FromParsingName(x);
                   ShellPropertyWriter pw = so.Properties.GetPropertyWriter();
                   try
                   {
                       // System.Author holds several values, so the name is passed as a
                       // one-element array.
                       pw.WriteProperty(SystemProperties.System.Author, new string[] { pr.NewAuthorText });
                   }
                   catch (Exception)
                   {
                       //だめなら仕方がないかどうか・・・
                   }
                   // Close commits the written property before the shell object is released.
                   pw.Close();
                   so.Dispose();
               }

               //applyを待たずにリストボックスのみ更新、ただSetValue経由じゃないと落ちる
               ObservableCollection<string> newfiles = new ObservableCollection<string>();
               // A copy with the new file is assigned through the setter, so AuthorFolder is
               // rebuilt once for every dropped file. The file is appended even if its tag write
               // failed. A file already listed is added again. The lock keeps another drop's
               // worker from assigning its copy in between, which would lose one of the files.
               lock (authorFilesLock)
               {
                   foreach (string p in pr.CD.fvm.CurrentSearchedFolder[pr.SelectedIdx].AuthorFiles)
                   {
                       newfiles.Add(p);
                   }
                   newfiles.Add(x);
                   pr.CD.fvm.CurrentSearchedFolder[pr.SelectedIdx].AuthorFiles = newfiles;
               }
           }
       }

       private void Window_Closing(object sender, CancelEventArgs e)
       {
           if (prohibitClose)
           {
               e.Cancel = true;
           }
       }

       private void HideButton_Click(object sender, RoutedEventArgs e)
       {
           this.Hide();
       }
   }
    /// <summary>
    /// Thread.Start passes a single object, so the author, the files, the window and the selected
    /// index travel together in this holder.
    /// </summary>
    public class AddAuthorParams
    {
       public string NewAuthorText;
       public string[] FilesToAdd;
       public ClipDrop CD;
       public int SelectedIdx;

       public AddAuthorParams(string author, string[] files, ClipDrop cd, int selected)
       {
           NewAuthorText = author;
            FilesToAdd = files;
            CD = cd;
            SelectedIdx = selected;
        }
    }    
}

namespace AlvoTec
{
    public class FolderViewModel : INotifyPropertyChanged
   {
       public FolderViewModel()
       {
           currentSearchedFolder = new ObservableCollection<SearchedFolder>();
           // Created once; every SearchedFolder gets this same instance, so all searches follow
           // edits to it.
           dirList = new ObservableCollection<string>();
       }

       private ObservableCollection<SearchedFolder> currentSearchedFolder;
       private ObservableCollection<string> dirList;

       /// <summary>
       /// Goes through the AuthorName setter, which searches the shared directories for files by
       /// this author.
       /// </summary>
       public void AddNewAuthor(string author)
       {
           currentSearchedFolder.Add(new SearchedFolder(author, dirList));
       }
       /// <summary>
       /// Keeps the given file list as-is; the constructor sets the name field directly, so no
       /// author search is run.
       /// </summary>
       public void AddNewAuthor(string author, ObservableCollection<string> files)
       {
           currentSearchedFolder.Add(new SearchedFolder(author,files,dirList));
       }
       /// <summary>
       /// Replacing the collection changes what ClipDrop's combo indices refer to.
       /// </summary>
       public ObservableCollection<SearchedFolder> CurrentSearchedFolder
       {
           get { return currentSearchedFolder;}
           set
           {
               currentSearchedFolder = value;
               this.NotifyPropertyChanged("CurrentSearchedFolder");
           }
       }


       public ObservableCollection<string> DirList
       {
           get { return dirList; }
           set
           {
               // The contents are replaced, not the list, because every SearchedFolder shares it.
               List<string> dirs = value.ToList();
               // Copying to dirs first matters when value is dirList itself: clearing would
               // otherwise empty the source before the items are re-added. Existing entries are
               // not re-searched here.
               dirList.Clear();
               dirs.ForEach(dirList.Add);
               this.NotifyPropertyChanged("DirList");
           }
       }
       public event PropertyChangedEventHandler PropertyChanged;

       void NotifyPropertyChanged(string info)
       {
           if (PropertyChanged != null)
           {
               this.PropertyChanged(this, new PropertyChangedEventArgs(info));
           }
       }
   }

   /// <summary>
   /// Setting a name searches for files by that author; setting a file list rebuilds AuthorFolder
   /// as a search that matches exactly those paths.
   /// </summary>
   public class SearchedFolder : INotifyPropertyChanged
   {
       /// <summary>
       /// dirList must be set before AuthorFiles, because the AuthorFiles setter builds its search
       /// over it. The name is written to the field, so no author search runs.
       /// </summary>
       public SearchedFolder(string author, ObservableCollection<string> files, ObservableCollection<string> dirs)
       {
           dirList = dirs;
           AuthorFiles = files;
           authorName = author;
       }
       public SearchedFolder(string author, ObservableCollection<string> dirs)
       {
           dirList = dirs;
           AuthorName = author;
       }

       private ObservableCollection<string> dirList;
       private string authorName;
       private ObservableCollection<string> authorFiles;
       private ShellSearchFolder authorFolder;

       public string AuthorName
       {
           get { return authorName; }
           // Runs an Author-equals search scoped to the shared directories and collects each hit's
           // display path. It then passes the paths to AuthorFiles, which builds a second search
           // folder.
           set { 
               authorName = value;
               
               var authorCondition = SearchConditionFactory.CreateLeafCondition(SystemProperties.System.Author, authorName, SearchConditionOperation.Equal);

               if (authorFolder != null) authorFolder.Dispose();
               ShellSearchFolder sf = new ShellSearchFolder(authorCondition, dirList.ToArray());
               ObservableCollection<string> newfiles = new ObservableCollection<string>();
               // Enumerating the search folder runs the query. Each child is disposed once its
               // path has been read.
               foreach (ShellObject child in sf)
               {
                   newfiles.Add(child.Properties.System.ItemPathDisplay.Value);
                   child.Dispose();
               }
               sf.Dispose();
               AuthorFiles = newfiles;



               this.NotifyPropertyChanged("AuthorName");
           }
       }
       public ObservableCollection<string> AuthorFiles
       {
           get { return authorFiles; }
           // One exact ItemPathDisplay condition per file is combined with OR. For example,
           // ["a.mp4","b.wmv"] gives path==a OR path==b, so AuthorFolder shows just the listed
           // files found under dirList.
           set { 
               authorFiles = value;

               List<SearchCondition> pathConditions = new List<SearchCondition>();
               foreach (string x in authorFiles)
               {
                   pathConditions.Add(SearchConditionFactory.CreateLeafCondition(SystemProperties.System.ItemPathDisplay, x, SearchConditionOperation.Equal));
               }
               SearchCondition anyPath = SearchConditionFactory.CreateAndOrCondition(SearchConditionType.Or, true, pathConditions.ToArray());
               if (authorFolder != null) authorFolder.Dispose();
               // Assigned through the property so the AuthorFolder change notification fires
               // before the AuthorFiles one.
               AuthorFolder = new ShellSearchFolder(anyPath, dirList.ToArray());


               this.NotifyPropertyChanged("AuthorFiles");
           }
       }
       public ShellSearchFolder AuthorFolder
       {
           get { return authorFolder; }
           set 
           { 
               authorFolder = value;
               this.NotifyPropertyChanged("AuthorFolder");
           }
       }




       public event PropertyChangedEventHandler PropertyChanged;

       void NotifyPropertyChanged(string info)
       {
           if (PropertyChanged != null)
           {
               this.PropertyChanged(this, new PropertyChangedEventArgs(info));
           }
       }
   }
   

   
}
namespace AlvoTec.Views
{
    /// <summary>
    /// folderselect.xaml の相互作用ロジック
    /// </summary>
    public partial class FolderSelect : Window
    {
        private FolderViewModel fvm;
        public FolderSelect(FolderViewModel f)
        {
            fvm = f;
            InitializeComponent();
            this.DataContext = fvm;
        }

        private void RemovePathButton_Click(object sender, RoutedEventArgs e)
        {
            if (FoldersListBox.SelectedIndex != -1)
            {
                // Edits the shared list in place. Entries already searched keep their results
                // until their setters run again.
                fvm.DirList.RemoveAt(FoldersListBox.SelectedIndex);
            }
        }

        private void AddPathButton_Click(object sender, RoutedEventArgs e)
        {
            // The Windows Forms folder dialog is used from WPF; only an OK result adds a path, and
            // duplicates are not checked.
            System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult r = fd.ShowDialog();
            if (r == System.Windows.Forms.DialogResult.OK)
            {
                fvm.DirList.Add(fd.SelectedPath);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
