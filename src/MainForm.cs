/*
 * Builds the main window that keeps a list of accounts and a set of launch settings, and hands the
 * checked accounts to an Engine that launches and tracks game windows. The constructor loads
 * settings and accounts from Storage, subscribes to Engine status events and to Log lines, lays
 * out the controls and then creates the window handle so those callbacks can be queued onto the UI
 * thread through BeginInvokeSafe. Each change to the account list is written through SaveAccounts
 * and redrawn by RefreshList, which fills every row from the engine's runtime record for that
 * login. The settings controls are copied into the shared Settings object by UiToSettings before
 * each save, start or import. Closing or minimizing the window only hides it to the tray; ExitApp
 * is what ends the program.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CaldaLix
{
    public class MainForm : Form
    {
        /// <summary>
        /// Persisted account list; each ListView item stores its account's Login in Tag, and rows
        /// are matched back to entries by that login, so AddAccount and EditAccount refuse logins
        /// that differ only in letter case.
        /// </summary>
        List<Account> _accounts = new List<Account>();
        Settings _settings;
        readonly Engine _engine;

        /// <summary>
        /// Set only by ExitApp, so OnFormClosing lets that close go through instead of hiding the
        /// window to the tray.
        /// </summary>
        bool _exiting;
        /// <summary>
        /// True while RefreshList rebuilds the rows, so setting Checked on the new items does not
        /// run the ItemChecked handler and save once per row.
        /// </summary>
        bool _loading;

        readonly ListView _list;
        readonly TextBox _log;
        readonly TextBox _gamePath, _workDir, _title;
        readonly NumericUpDown _delay, _max;
        readonly ComboBox _mode;
        readonly NotifyIcon _tray = new NotifyIcon();
        readonly Label _statusLbl = new Label { AutoSize = true, Text = "Мониторинг: остановлен" };

        /// <summary>
        /// Makes the tray balloon appear only on the first hide of a session.
        /// </summary>
        bool _tipShown;

        public MainForm()
        {
            Text = "CaldaLix";
            Size = new Size(900, 680);
            MinimumSize = new Size(760, 520);
            StartPosition = FormStartPosition.CenterScreen;

            // иконка: своя, из ресурсов; если её нет - иконка exe; если и она недоступна - стандартная
            LoadIcons();

            _settings = Storage.LoadSettings();
            try { _accounts = Storage.LoadAccounts(); }
            catch (Exception ex)
            {
                // копия нечитаемого файла: сохранение нового списка не должно его уничтожить
                var copy = Storage.FileOf("accounts.dat." + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".bak");
                File.Copy(Storage.FileOf("accounts.dat"), copy, true);
                MessageBox.Show("Не удалось расшифровать accounts.dat (файл создан другим пользователем Windows "
                                + "или повреждён).\n" + ex.Message + "\nКопия файла: " + copy, "CaldaLix",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // The engine gets the same Settings instance that the UI edits; StartSelected
            // reassigns it after copying the current control values in.
            _engine = new Engine(_settings);
            // Each status event carries a record whose Login selects the row to repaint; the
            // repaint is queued on the UI thread and is dropped if the form has no handle yet or
            // is disposed.
            _engine.StatusChanged += r => BeginInvokeSafe(() => UpdateRow(r.Login));
            Log.Line += l => BeginInvokeSafe(() => AppendLog(l));

            // ---------- список аккаунтов ----------
            _list = new ListView
            {
                View = View.Details,
                CheckBoxes = true,
                FullRowSelect = true,
                Dock = DockStyle.Fill,
                HideSelection = false
            };
            _list.Columns.Add("Логин", 220);
            _list.Columns.Add("Статус", 130);
            _list.Columns.Add("PID", 80);
            _list.Columns.Add("Примечание", 300);
            _list.ItemChecked += (a, e) =>
            {
                if (_loading) return;
                var acc = _accounts.FirstOrDefault(x => x.Login == (string)e.Item.Tag);
                // Comparing with the stored flag means a check change that already matches the
                // model does not write the file again.
                if (acc != null && acc.Selected != e.Item.Checked)
                {
                    acc.Selected = e.Item.Checked;
                    SaveAccounts();
                }
            };
            _list.DoubleClick += (a, e) => EditAccount();

            // кнопки над списком
            var listBtns = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            // Local helper that makes an auto-sized button with a click handler; it is reused for
            // the list, run, browse and save buttons.
            Button B(string text, EventHandler h) { var b = new Button { Text = text, AutoSize = true, Margin = new Padding(3) }; b.Click += h; return b; }
            listBtns.Controls.AddRange(new Control[]
            {
                B("Добавить", (a,e)=>AddAccount()),
                B("Изменить", (a,e)=>EditAccount()),
                B("Удалить", (a,e)=>DeleteAccount()),
                B("Отметить все", (a,e)=>CheckAll(true)),
                B("Снять все", (a,e)=>CheckAll(false)),
                B("Импорт config.txt…", (a,e)=>ImportConfig()),
            });

            // ---------- кнопки управления ----------
            var runBtns = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            var startBtn = B("▶ Старт выбранных", (a, e) => StartSelected());
            startBtn.Font = new Font(startBtn.Font, FontStyle.Bold);
            runBtns.Controls.AddRange(new Control[]
            {
                startBtn,
                B("■ Стоп", (a,e)=>_engine.Stop()),
                B("Свернуть в трей", (a,e)=>HideToTray()),
            });
            _statusLbl.Margin = new Padding(12, 9, 3, 3);
            runBtns.Controls.Add(_statusLbl);

            // ---------- настройки ----------
            int row = 0;
            var grid = new TableLayoutPanel
            {
                ColumnCount = 3,
                AutoSize = true,
                Dock = DockStyle.Fill
            };
            // Places a label in column 0, the control in column 1 and an optional extra control in
            // column 2, then advances the row counter captured from the constructor.
            void AddRow(string label, Control c, Control extra = null)
            {
                grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left },
                                  0, row);
                grid.Controls.Add(c, 1, row);
                if (extra != null) grid.Controls.Add(extra, 2, row);
                row++;
            }

            _gamePath = new TextBox { Width = 380 };
            _workDir = new TextBox { Width = 380 };
            _title = new TextBox { Width = 200 };
            // The delay runs from 0.1 to 10 in steps of 0.1; SettingsToUi clamps the stored value
            // into this range, so a stored 0.05 shows as 0.1 and 25 shows as 10.
            _delay = new NumericUpDown { DecimalPlaces = 1, Increment = 0.1M, Minimum = 0.1M, Maximum = 10, Width = 70 };
            _max = new NumericUpDown { Minimum = 1, Maximum = 50, Width = 70 };
            _mode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
            _mode.Items.AddRange(new object[]
            {
                "WM_CHAR (по умолчанию)",
                "WM_KEYDOWN + WM_CHAR + WM_KEYUP",
                "WM_KEYDOWN + WM_KEYUP"
            });

            AddRow("Путь к игре (L2.exe):", _gamePath, B("Обзор…", (a, e) => BrowseGame()));
            AddRow("Рабочая папка:", _workDir, B("Обзор…", (a, e) => BrowseDir()));
            AddRow("", _title, null);
            AddRow("", _delay, null);
            AddRow("", _max, null);
            AddRow("Способ ввода символов:", _mode,
                   B("Сохранить настройки", (a, e) => { UiToSettings(); Storage.SaveSettings(_settings); Log.Write("Настройки сохранены"); }));

            var settingsBox = new GroupBox
            {
                Text = "Настройки",
                Dock = DockStyle.Top,
                AutoSize = true,
                Padding = new Padding(8)
            };
            settingsBox.Controls.Add(grid);

            // ---------- журнал ----------
            _log = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill,
                Font = new Font("Consolas", 9F)
            };
            var logBox = new GroupBox { Text = "Журнал (relogin.log, пароли не пишутся)", Dock = DockStyle.Fill };
            logBox.Controls.Add(_log);

            // Docking is laid out from the last-added control backwards, so settingsBox takes the
            // top edge first, runBtns goes under it, then listBtns, and _list, added first, fills
            // the remaining space.
            var listPanel = new Panel { Dock = DockStyle.Fill };
            listPanel.Controls.Add(_list);
            listPanel.Controls.Add(listBtns);
            listPanel.Controls.Add(runBtns);
            listPanel.Controls.Add(settingsBox);

            var split = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Horizontal
            };
            split.Panel1.Controls.Add(listPanel);
            split.Panel2.Controls.Add(logBox);
            Controls.Add(split);

            Shown += (a, e) =>
            {
                // Done on Shown, when the real client height is known; for example a height of 640
                // puts the splitter at 470, and any height under 470 uses the 300 floor.
                // SplitterDistance throws when the value does not fit the panels, and the catch
                // then leaves the default split.
                try { split.SplitterDistance = Math.Max(300, ClientSize.Height - 170); }
                catch { }
            };

            var tip = new ToolTip();
            tip.SetToolTip(_list, "Галочка = аккаунт будет запущен кнопкой «Старт выбранных». Двойной щелчок — изменить.");
            tip.SetToolTip(_mode, "Если в поле логина появляются двойные символы или ничего — попробуйте другой способ.");

            BuildTray();
            SettingsToUi();
            RefreshList();
            CreateHandle();   // без окна BeginInvokeSafe пропускает строки журнала
            Log.Write("CaldaLix запущен");

            // The status label is refreshed by polling _engine.Running every two seconds rather
            // than by an engine event.
            var timer = new System.Windows.Forms.Timer { Interval = 2000 };
            timer.Tick += (s, e) =>
            {
                _statusLbl.Text = "Мониторинг: " + (_engine.Running ? "работает" : "остановлен");
            };
            timer.Start();
        }

        // ---------------------------------------------------------------- иконки

        void LoadIcons()
        {
            // 1) своя иконка из ресурсов exe
            try
            {
                // The using disposes the resource stream when the block ends, so its bytes are
                // copied into a MemoryStream first.
                using var s = GetType().Assembly.GetManifestResourceStream("CaldaLix.fentenia.ico");
                if (s != null)
                {
                    var ms = new MemoryStream();
                    s.CopyTo(ms);
                    // Each Icon constructor reads from the current position, so the stream is
                    // rewound before each of the two reads.
                    ms.Position = 0;
                    Icon = new Icon(ms);
                    ms.Position = 0;
                    // The tray gets the system small-icon size taken from the same icon data; this
                    // branch returns early and skips the shared assignment at the end.
                    _tray.Icon = new Icon(ms, SystemInformation.SmallIconSize);
                    return;
                }
            }
            catch { }

            // 2) иконку основной программы
            try
            {
                Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
            catch
            {
                // 3) стандартная иконка Windows
                Icon = SystemIcons.Application;
            }
            // In both fallback cases the tray uses the same icon as the window.
            _tray.Icon = Icon;
        }

        // ---------------------------------------------------------------- связь с потоком наблюдения

        void BeginInvokeSafe(Action a)
        {
            if (IsDisposed || !IsHandleCreated) return;
            // The handle can be destroyed between the check and the call; the resulting exception
            // is swallowed and that update is lost.
            try { BeginInvoke(a); } catch { }
        }

        // ---------------------------------------------------------------- окно и трей

        void BuildTray()
        {
            _tray.Text = "CaldaLix";
            // The tray icon stays visible for the whole session, not only while the window is
            // hidden.
            _tray.Visible = true;
            var menu = new ContextMenuStrip();
            menu.Items.Add("Открыть", null, (s, e) => ShowFromTray());
            menu.Items.Add("Старт выбранных", null, (s, e) => StartSelected());
            menu.Items.Add("Стоп", null, (s, e) => _engine.Stop());
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Выход", null, (s, e) => ExitApp());
            _tray.ContextMenuStrip = menu;
            _tray.DoubleClick += (s, e) => ShowFromTray();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Minimizing goes the same way as the close button: the window is hidden and reached
            // again from the tray.
            if (WindowState == FormWindowState.Minimized)
                HideToTray();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a user close is turned into a hide; other reasons, including the
            // Application.Exit call made by ExitApp, fall through to the normal close.
            if (!_exiting && e.CloseReason == CloseReason.UserClosing)
            {
                // крестик не завершает программу - прячем в трей
                e.Cancel = true;
                HideToTray();
                return;
            }
            base.OnFormClosing(e);
        }

        void HideToTray()
        {
            Hide();
            if (!_tipShown)
            {
                _tipShown = true;
                _tray.ShowBalloonTip(3000, "CaldaLix",
                    "Программа работает в трее. Правый щелчок — меню.", ToolTipIcon.Info);
            }
        }

        void ShowFromTray()
        {
            Show();
            // A window that was hidden while minimized would come back still minimized, so it is
            // restored before being activated.
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Stops monitoring, saves the current control values, removes the tray icon and then
        /// exits; each step that can fail is wrapped, so a failure there does not stop the exit.
        /// </summary>
        void ExitApp()
        {
            _exiting = true;
            // сначала останавливаем мониторинг
            try { _engine.Stop(); } catch { }
            try
            {
                UiToSettings();
                Storage.SaveSettings(_settings);
            }
            catch { }
            _tray.Visible = false;
            _tray.Dispose();
            Log.Write("CaldaLix закрыт");
            Application.Exit();
        }

        // ---------------------------------------------------------------- настройки интерфейса

        void SettingsToUi()
        {
            _gamePath.Text = _settings.GamePath;
            _workDir.Text = _settings.WorkingDir;
            _title.Text = _settings.WindowTitle;
            _delay.Value = (decimal)Math.Min(10, Math.Max(0.1, _settings.DelayTime));
            _max.Value = Math.Min(50, Math.Max(1, _settings.MaxWindows));
            // InputMode indexes the three _mode entries; values below 0 select the first and
            // values above 2 select the last.
            _mode.SelectedIndex = Math.Min(2, Math.Max(0, _settings.InputMode));
        }

        void UiToSettings()
        {
            // Text fields are trimmed, so surrounding spaces are never saved.
            _settings.GamePath = _gamePath.Text.Trim();
            _settings.WorkingDir = _workDir.Text.Trim();
            _settings.WindowTitle = _title.Text.Trim();
            _settings.DelayTime = (double)_delay.Value;
            _settings.MaxWindows = (int)_max.Value;
            _settings.InputMode = _mode.SelectedIndex;
        }

        void BrowseGame()
        {
            using var dlg = new OpenFileDialog
            {
                Filter = "L2.exe|*.exe",
                FileName = _gamePath.Text
            };
            // GetDirectoryName can throw on a malformed path, and then the dialog opens in its
            // default folder.
            try { dlg.InitialDirectory = Path.GetDirectoryName(_gamePath.Text); } catch { }
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                _gamePath.Text = dlg.FileName;
                // Picking the executable also sets the working folder to the folder that contains
                // it.
                _workDir.Text = Path.GetDirectoryName(dlg.FileName);
            }
        }

        void BrowseDir()
        {
            using var dlg = new FolderBrowserDialog { SelectedPath = _workDir.Text };
            if (dlg.ShowDialog(this) == DialogResult.OK)
                _workDir.Text = dlg.SelectedPath;
        }

        // ---------------------------------------------------------------- список аккаунтов

        void SaveAccounts()
        {
            // On failure the in-memory change is kept and only an error message is shown, so the
            // file and the list can differ until the next successful save.
            try { Storage.SaveAccounts(_accounts); }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Ошибка сохранения: " + ex.Message);
            }
        }

        void RefreshList()
        {
            _loading = true;
            _list.BeginUpdate();
            _list.Items.Clear();
            foreach (var acc in _accounts)
            {
                // Four columns are created up front so FillRow can write sub-items 1 to 3; Tag
                // keeps the login for lookups.
                var it = new ListViewItem(new[] { acc.Login, "", "", "" }) { Tag = acc.Login, Checked = acc.Selected };
                _list.Items.Add(it);
                FillRow(it);
            }
            _list.EndUpdate();
            _loading = false;
        }

        internal static string StateText(AccState s) => s switch
        {
            AccState.Launching => "запуск",
            AccState.Online => "в сети",
            AccState.Relogin => "релогин",
            AccState.Error => "ошибка",
            _ => "остановлен"
        };

        void FillRow(ListViewItem it)
        {
            // An account the engine has no record for gives null, which shows as stopped with an
            // empty PID and note.
            var rt = _engine.Get((string)it.Tag);
            var state = rt?.State ?? AccState.Stopped;
            it.SubItems[1].Text = StateText(state);
            // A PID of 0 or less is shown as an empty cell.
            it.SubItems[2].Text = rt != null && rt.Pid > 0 ? rt.Pid.ToString() : "";
            it.SubItems[3].Text = rt?.Note ?? "";
            it.ForeColor = state switch
            {
                AccState.Online => Color.DarkGreen,
                AccState.Error => Color.Firebrick,
                AccState.Relogin => Color.DarkOrange,
                AccState.Launching => Color.RoyalBlue,
                _ => SystemColors.WindowText
            };
        }

        void UpdateRow(string login)
        {
            // Every row whose login matches is repainted, ignoring letter case.
            foreach (ListViewItem it in _list.Items)
                if (string.Equals((string)it.Tag, login, StringComparison.OrdinalIgnoreCase))
                    FillRow(it);
        }

        Account SelectedAccount()
        {
            if (_list.SelectedItems.Count == 0) return null;
            // Only the first selected row is used when several are selected.
            return _accounts.FirstOrDefault(x => x.Login == (string)_list.SelectedItems[0].Tag);
        }

        void AddAccount()
        {
            using var dlg = new AccountDialog("", false);
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            if (_accounts.Any(a => string.Equals(a.Login, dlg.Login, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show(this, "Такой логин уже есть.");
                return;
            }
            // New accounts start checked, so they are included in the next start.
            _accounts.Add(new Account { Login = dlg.Login, Password = dlg.Password, Selected = true });
            SaveAccounts();
            RefreshList();
            Log.Write("Добавлен аккаунт " + dlg.Login);
        }

        void EditAccount()
        {
            var acc = SelectedAccount();
            if (acc == null)
            {
                MessageBox.Show(this, "Выберите аккаунт в списке.");
                return;
            }
            using var dlg = new AccountDialog(acc.Login, true);
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            // The duplicate check is skipped when only the letter case changes, so renaming "abc"
            // to "ABC" is allowed.
            if (!string.Equals(acc.Login, dlg.Login, StringComparison.OrdinalIgnoreCase)
                && _accounts.Any(x => string.Equals(x.Login, dlg.Login, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show(this, "Такой логин уже есть.");
                return;
            }
            // смена логина - счётчики и окно относятся к старому логину
            if (!string.Equals(acc.Login, dlg.Login, StringComparison.OrdinalIgnoreCase))
                _engine.ForgetAccount(acc.Login);
            acc.Login = dlg.Login;
            // A null password from the dialog keeps the stored one.
            if (dlg.Password != null) acc.Password = dlg.Password;
            SaveAccounts();
            RefreshList();
            Log.Write("Изменён аккаунт " + acc.Login);
        }

        void DeleteAccount()
        {
            var acc = SelectedAccount();
            if (acc == null)
            {
                MessageBox.Show(this, "Выберите аккаунт в списке.");
                return;
            }
            if (MessageBox.Show(this, "Удалить аккаунт " + acc.Login + "?", "CaldaLix",
                                MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            // The engine drops its runtime record before the account leaves the list.
            _engine.ForgetAccount(acc.Login);
            _accounts.Remove(acc);
            SaveAccounts();
            RefreshList();
            Log.Write("Удалён аккаунт " + acc.Login);
        }

        void CheckAll(bool v)
        {
            // All flags are set in the model and saved once; RefreshList then sets the check boxes
            // with _loading raised, so no further saves happen.
            foreach (var a in _accounts) a.Selected = v;
            SaveAccounts();
            RefreshList();
        }

        void ImportConfig()
        {
            using var dlg = new OpenFileDialog
            {
                Filter = "config.txt|*.txt|Все файлы|*.*",
                Title = "Импорт из старого config.txt"
            };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                // Copies the controls into _settings first so the import works from the values
                // currently on screen.
                UiToSettings();
                var (scan, list) = Storage.ImportOldConfig(dlg.FileName, _settings);
                int added = 0, updated = 0;
                foreach (var a in list)
                {
                    // An existing login, matched ignoring case, only gets the imported password;
                    // its check state is kept. Unknown logins are appended as they come from the
                    // import.
                    var ex = _accounts.FirstOrDefault(x => string.Equals(x.Login, a.Login, StringComparison.OrdinalIgnoreCase));
                    if (ex != null)
                    { ex.Password = a.Password; updated++; }
                    else
                    { _accounts.Add(a); added++; }
                }
                // из старого файла подхватываем также пути
                _settings.GamePath = scan.GamePath;
                _settings.WorkingDir = scan.WorkingDir;
                _settings.WindowTitle = scan.WindowTitle;
                // InputMode is not taken from the imported values and keeps its current setting.
                _settings.MaxWindows = scan.MaxWindows;
                _settings.DelayTime = scan.DelayTime;

                // Settings and accounts are saved before SettingsToUi pushes the imported values
                // back into the controls; any exception in these steps ends in the error message
                // below.
                Storage.SaveSettings(_settings);
                SaveAccounts();
                SettingsToUi();
                RefreshList();
                Log.Write($"Импорт: добавлено {added}, обновлено {updated} аккаунтов");
                MessageBox.Show(this, $"Импортировано: новых {added}, обновлено {updated}.\n" +
                                      "Пароли сохранены в зашифрованном accounts.dat.\n" +
                                      "Старый config.txt с открытыми паролями можно удалить вручную.",
                                "CaldaLix");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Ошибка импорта: " + ex.Message);
            }
        }

        // ---------------------------------------------------------------- запуск

        void StartSelected()
        {
            // Current control values are saved and handed to the engine before any checks, so even
            // a start that is refused keeps the edited settings.
            UiToSettings();
            Storage.SaveSettings(_settings);
            _engine.Settings = _settings;
            var sel = _accounts.Where(a => a.Selected).ToList();
            if (sel.Count == 0)
            {
                // With the window hidden a message box would have no visible owner, so a tray
                // balloon is shown instead.
                if (Visible)
                    MessageBox.Show(this, "Отметьте галочками аккаунты для запуска.");
                else
                    _tray.ShowBalloonTip(3000, "CaldaLix", "Нет отмеченных аккаунтов.", ToolTipIcon.Warning);
                return;
            }
            if (!File.Exists(_settings.GamePath))
            {
                // The window is brought up from the tray before reporting a missing game file.
                ShowFromTray();
                MessageBox.Show(this, "Не найден файл игры: " + _settings.GamePath);
                return;
            }
            // Only accounts with Selected set are passed; the list is then redrawn to show their
            // new states.
            _engine.Start(sel);
            RefreshList();
        }

        // ---------------------------------------------------------------- журнал

        void AppendLog(string line)
        {
            // Keeps the box bounded: past 200,000 characters only the last 100,000 are kept, so a
            // text of 200,050 characters drops its first 100,050.
            if (_log.TextLength > 200000)
                _log.Text = _log.Text.Substring(_log.TextLength - 100000);
            _log.AppendText(line + Environment.NewLine);
        }
    }
}
