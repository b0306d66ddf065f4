/*
 * Shows a directory's contents in a Windows Forms list box: an optional ".." parent row, then
 * subdirectories, then files, or the logical drives when no directory is set. Each visible row's
 * text sits in Items, and the matching FileSystemInfo sits at the same index in infos. Property
 * setters call UpdateItems, which either fills both lists at once or, in asynchronous mode, shows
 * a placeholder and queues a thread-pool worker. That worker fills infos and posts back to
 * syncUpdateItems on the UI thread. A version counter, bumped on every directory change and async
 * rebuild, lets stale workers drop their results, and BeginUpdate/EndUpdate hold rebuilds until
 * the outermost EndUpdate.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using W = System.Windows.Forms;

namespace Solvario.Commander
{
    //======================================================================
    // class FileListBox
    //======================================================================
    [DesignerCategory( "Code" )]
    public class FileListBox : W.ListBox
    {
        /// <summary>
        /// Bit masks for the flags field. fNeedUpdate marks a rebuild that was asked for while
        /// updating was above zero; the other masks back the public properties.
        /// </summary>
        internal const uint fNeedUpdate = 1U;
        internal const uint fAsync      = 2U;
        internal const uint fDrives     = 4U;
        internal const uint fDirs       = 8U;
        internal const uint fParent     = 16U;
        internal const uint fFiles      = 32U;
        internal const uint fNavigate   = 64U;

        int          updating;
        /// <summary>
        /// Volatile because the worker thread reads it without taking the lock. An older value in a
        /// queued work item or a posted callback marks that result as stale.
        /// </summary>
        protected volatile int version;
        DirectoryInfo dir;
        string        fmtDir;
        string        fmtFile;
        string        fmtSearching;
        /// <summary>
        /// The starting bits match the DefaultValue attributes below: parent, directories, files
        /// and navigation on; async and drives off.
        /// </summary>
        internal Flags32 flags = new Flags32( fParent | fDirs | fFiles | fNavigate );
        protected readonly List<FileSystemInfo> infos = new List<FileSystemInfo>();

        public FileListBox () { }

        // DirectoryFormat
        public static string DefaultDirectoryFormat = "[{0}]";
        /// <summary>
        /// The designer persists the format only when one was set explicitly. A null field falls
        /// back to the static default, so changing DefaultDirectoryFormat affects every box without
        /// its own format.
        /// </summary>
        bool ShouldSerializeDirectoryFormat () => fmtDir != null;
        [AmbientValue( null )]
        public string DirectoryFormat
        {
            get => fmtDir ?? DefaultDirectoryFormat;
            set
            {
                if (fmtDir == value)
                    return;
                fmtDir = value;
                // An empty format leaves names unchanged; otherwise Add passes the format and the
                // name to STR.Invariant.
                UpdateItems();
            }
        }

        // FileFormat
        public static string DefaultFileFormat = "";
        bool ShouldSerializeFileFormat () => fmtFile != null;
        [AmbientValue( null )]
        public string FileFormat
        {
            get => fmtFile ?? DefaultFileFormat;
            set
            {
                if (fmtFile == value)
                    return;
                fmtFile = value;
                UpdateItems();
            }
        }

        // SearchingFormat
        public static string DefaultSearchingFormat = "Searching...";
        bool ShouldSerializeSearchingFormat () => fmtSearching != null;
        [AmbientValue( null )]
        public string SearchingFormat
        {
            get => fmtSearching ?? DefaultSearchingFormat;
            set
            {
                if (fmtSearching == value)
                    return;
                // No rebuild here: the new text appears only the next time an asynchronous
                // UpdateItems shows its placeholder row.
                fmtSearching = value;
            }
        }

        // Asynchronous
        [DefaultValue( false )]
        public bool Asynchronous
        {
            get => flags[fAsync];
            // Switching modes does not rebuild; the new mode takes effect on the next UpdateItems
            // call.
            set => flags[fAsync] = value;
        }

        // ShowDrives
        [DefaultValue( false )]
        public bool ShowDrives
        {
            get => flags[fDrives];
            set
            {
                if (flags[fDrives] == value)
                    return;
                flags[fDrives] = value;
                UpdateItems();
            }
        }

        // ShowDirectories
        [DefaultValue( true )]
        public bool ShowDirectories
        {
            get => flags[fDirs];
            set
            {
                if (flags[fDirs] == value)
                    return;
                flags[fDirs] = value;
                UpdateItems();
            }
        }

        // ShowParent
        [DefaultValue( true )]
        public bool ShowParent
        {
            get => flags[fParent];
            set
            {
                if (flags[fParent] == value)
                    return;
                flags[fParent] = value;
                UpdateItems();
            }
        }

        // ShowFiles
        [DefaultValue( true )]
        public bool ShowFiles
        {
            get => flags[fFiles];
            set
            {
                if (flags[fFiles] == value)
                    return;
                flags[fFiles] = value;
                UpdateItems();
            }
        }

        // Navigate
        [DefaultValue( true )]
        public bool Navigate
        {
            get => flags[fNavigate];
            set => flags[fNavigate] = value;
        }

        // Path
        [DefaultValue( "" )]
        public string Path
        {
            get => dir == null ? "" : dir.FullName;
            // An empty or null path clears the directory, which makes the box list drives, or
            // nothing when ShowDrives is off.
            set => this.DirectoryInfo = STR.IsEmptyOrNull( value ) ? null :
                                        new DirectoryInfo( value );
        }

        // DirectoryInfo
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public DirectoryInfo DirectoryInfo
        {
            get => dir;
            set
            {
                // DirectoryInfo has no == overload, so this compares references; a new instance
                // for the same path still rebuilds the list.
                if (dir == value)
                    return;
                if (flags[fAsync])
                {
                    // Changing version and dir together under the lock keeps a worker's in-lock
                    // version check consistent with the directory it captured.
                    lock (infos)
                    {
                        this.version++;
                        dir = value;
                    }
                }
                else
                {
                    this.version++;
                    dir = value;
                }
                UpdateItems();
            }
        }

        // SelectedInfo
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public FileSystemInfo SelectedInfo
        {
            get
            {
                int i = this.SelectedIndex;

                if (i < 0)
                    return null;

                if (!flags[fAsync])
                {
                    // Items can hold more rows than infos. For example, async with a parent gives
                    // ".." and "Searching..." over one infos entry, so selecting index 1 returns
                    // null; an error-message row behaves the same way.
                    if (i >= infos.Count)
                        return null;
                    return infos[i];
                }

                lock (infos)
                {
                    return i < infos.Count ? infos[i] : null;
                }
            }
        }

        // SelectedDirectoryInfo
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public DirectoryInfo SelectedDirectoryInfo => this.SelectedInfo as DirectoryInfo;

        // SelectedFileInfo
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public FileInfo SelectedFileInfo => this.SelectedInfo as FileInfo;

        // Updating
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public bool Updating => updating != 0;

        //------------------------------------------------------------------
        // Methods
        //------------------------------------------------------------------
        public void BeginUpdate () => updating++;

        public void EndUpdate ()
        {
            // Throw.InvOp rejects an unbalanced call. Only the outermost EndUpdate rebuilds, and
            // only if a rebuild was requested meanwhile.
            if (updating <= 0)
                Throw.InvOp( "EndUpdate without BeginUpdate" );
            if (--updating == 0 && flags[fNeedUpdate])
                UpdateItems();
        }

        //------------------------------------------------------------------
        // Overrides
        //------------------------------------------------------------------
        protected override void OnHandleCreated ( EventArgs e )
        {
            // UpdateItems does nothing before the handle exists, so the first fill of the list
            // happens here.
            UpdateItems();
            base.OnHandleCreated( e );
        }

        //------------------------------------------------------------------
        void Add ( FileSystemInfo info, string fmt )
        {
            // "&&" binds tighter than "||": the first row becomes ".." when a parent is shown, and
            // so does a null info, which is what Directory.GetParent returns for a root such as
            // "C:\".
            string name = ShowParent && Items.Count == 0 && dir != null || info == null
                        ? ".." : info.Name;
            if (fmt.Length > 0)
                name = STR.Invariant( fmt, name );
            infos.Add( info );
            Items.Add( name );
        }

        void Add ( FileSystemInfo info )
        { Add( info, true ); }
        /// <summary>
        /// Picks the format by type: FileInfo gets FileFormat, and anything else, including a null
        /// parent, gets DirectoryFormat. syncUpdateItems passes false because infos is already
        /// filled.
        /// </summary>
        void Add ( FileSystemInfo info, bool addToInfos )
        {
            string name = ShowParent && Items.Count == 0 && dir != null || info == null
                        ? ".." : info.Name;
            string fmt = info is FileInfo ? FileFormat : DirectoryFormat;
            if (fmt.Length > 0)
                name = STR.Invariant( fmt, name );
            if (addToInfos)
                infos.Add( info );
            Items.Add( name );
        }

        protected virtual void UpdateItems ()
        {
            // In the designer, or before the handle exists, there is nothing to fill.
            if (this.DesignMode || !this.IsHandleCreated)
                return;
            if (updating > 0)
            {
                flags[fNeedUpdate] = true;
                return;
            }

            lock (infos)
            {
                // Bumping version under the lock makes any worker still running for the old
                // listing fail its next version check.
                if (flags[fAsync])
                    this.version++;
                infos.Clear();
            }

            if (flags[fAsync])
            {
                Items.Clear();
                // The parent row goes into infos now, so the worker only appends directories and
                // files after it.
                if (ShowParent && dir != null)
                    Add( Directory.GetParent( dir.FullName ), DirectoryFormat );
                Items.Add( SearchingFormat );

                ThreadPool.QueueUserWorkItem( AsyncUpdateItems, version );
                Thread.Sleep( 0 ); // ensure the thread has been queued
                return;
            }

            // base reaches ListBox's own painting suspension; this class's BeginUpdate only counts
            // nesting.
            base.BeginUpdate();
            try
            {
                Items.Clear();
                // In sync mode, errors from GetDirectories or GetFiles (for example access denied)
                // propagate to the caller that set the directory, and rows added before the
                // failure stay.
                if (dir != null)
                {
                    if (ShowParent)
                        Add( Directory.GetParent( dir.FullName ), DirectoryFormat );
                    if (ShowDirectories)
                        foreach (DirectoryInfo d in dir.GetDirectories())
                            Add( d, DirectoryFormat );
                    if (ShowFiles)
                        foreach (FileInfo f in dir.GetFiles())
                            Add( f, FileFormat );
                }
                else
                {
                    if (ShowDrives)
                        foreach (string drive in Directory.GetLogicalDrives())
                            Add( new DirectoryInfo( drive ), DirectoryFormat );
                }
            }
            finally { base.EndUpdate(); }
        }

        //==================================================================
        // ASYNC UPDATING
        //==================================================================
        void syncUpdateItems ( int myver, Exception ex )
        {
            lock (infos)
            {
                // A result posted for an earlier version is dropped, so a fast second navigation
                // is not overwritten by the first listing.
                if (myver != version)
                    return; // old work item

                base.BeginUpdate();
                try
                {
                    Items.Clear();
                    // Items was just cleared, so the loop starts at 0 and rebuilds every row from
                    // infos, replacing the "Searching..." placeholder.
                    for (int i = Items.Count; i < infos.Count; i++)
                        Add( infos[i], false );
                    // The message becomes an extra row with no infos entry. If GetFiles fails
                    // after directories were added, the directories are shown followed by the
                    // error text.
                    if (ex != null)
                        Items.Add( ex.Message );
                }
                finally { base.EndUpdate(); }
            }
        }

        void AsyncUpdateItems ( object state )
        {
            // Captures dir once so that a concurrent directory change cannot switch directories
            // partway through the listing.
            DirectoryInfo _cur = dir;
            int _ver = (int) state;

            if (_ver != version)
                return; // old work item

            try
            {
                if (_cur == null)
                {
                    if (ShowDrives)
                    {
                        string[] drives = Directory.GetLogicalDrives();
                        lock (infos)
                        {
                            if (_ver != version)
                                return; // old work item
                            foreach (string drive in drives)
                                infos.Add( new DirectoryInfo( drive ) );
                        }
                    }
                }
                else
                {
                    if (ShowDirectories)
                    {
                        // The slow disk listing runs outside the lock so the UI thread is not
                        // blocked; the lock is held only while appending and rechecking the
                        // version.
                        DirectoryInfo[] di = _cur.GetDirectories();
                        lock (infos)
                        {
                            if (_ver != version)
                                return; // old work item
                            foreach (DirectoryInfo d in di)
                                infos.Add( d );
                        }
                    }

                    if (ShowFiles)
                    {
                        FileInfo[] fi = _cur.GetFiles();
                        lock (infos)
                        {
                            if (_ver != version)
                                return; // old work item
                            foreach (FileInfo f in fi)
                                infos.Add( f );
                        }
                    }
                }

                // BeginInvoke marshals the rebuild to the UI thread, which owns Items.
                if (_ver == version)
                    this.BeginInvoke( new Action<int, Exception>( syncUpdateItems ), _ver, null );
            }
            catch (Exception e)
            {
                // Failures are posted like results, so the message shows up in the list instead of
                // being lost on the pool thread.
                if (_ver == version)
                    this.BeginInvoke( new Action<int, Exception>( syncUpdateItems ), _ver, e );
            }
        }

        //------------------------------------------------------------------
        // Overrides
        //------------------------------------------------------------------
        protected override void OnDoubleClick ( EventArgs e )
        {
            // Example: at "C:\" with ShowParent, row 0 is ".." over a null info. Double-clicking
            // it sets DirectoryInfo to null, which shows the drive list.
            if (Navigate && ShowDirectories)
            {
                DirectoryInfo _old = dir;
                DirectoryInfo di = this.SelectedDirectoryInfo;
                if (di != null || ShowParent && this.SelectedIndex == 0)
                {
                    try { this.DirectoryInfo = di; }
                    catch
                    {
                        // When the setter throws, dir has already changed, so assigning _old here
                        // is not a no-op. If restoring also fails, the box falls back to the drive
                        // view.
                        try { this.DirectoryInfo = _old; }
                        catch { this.DirectoryInfo = null; }
                    }
                }
            }
            // Raised after navigation, so DoubleClick handlers see the new directory and its list.
            base.OnDoubleClick( e );
        }
    }
}//namespace
