/*
 * Runs the app's main page: it lists each day that has stored locations, newest first, records one
 * new location on demand, deletes a whole day, and holds the settings switches. Add starts a
 * LocationService whose first position is written to the database, after which the list is rebuilt
 * and the service stopped; the screen stays locked while it waits. The tracking switch schedules
 * or removes a background PeriodicTask named by periodicTaskName and enables or disables the
 * notify switch. The ignoreToggleSwitchEvents flag keeps switch handlers from acting while
 * OnNavigatedTo sets the switches. Tapping a day opens DisplayPage with that day's text as
 * ParamDate.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Tasks;
using Common;
using Common.Database;
using Common.Resources;

namespace OnMyWay
{
    public partial class MainPage : PhoneApplicationPage
    {
        //代理作業の名称
        private const string periodicTaskName = "PeriodicAgent";
        //定期的な代理作業
        PeriodicTask periodicTask = null;
        //トグルスイッチのイベント
        bool ignoreToggleSwitchEvents;
        //位置情報サービス
        LocationService locationService = null;

        // コンストラクター
        public MainPage()
        {
            // The Loaded handler clears ignoreToggleSwitchEvents, so until then every switch
            // handler returns early and the IsChecked values set in OnNavigatedTo do not
            // reschedule the agent or rewrite the settings.
            InitializeComponent();
        }

        //ページ遷移完了後に発生するイベントハンドラー
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Switch states and the day list are rebuilt only on a fresh navigation; on a return
            // to the page they keep what the user last saw.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                //各トグルスイッチョイベント無効にする
                ignoreToggleSwitchEvents = true;
                //代理作業の検索
                var Task = ScheduledActionService.Find(periodicTaskName) as PeriodicTask;
                // The tracking switch follows the scheduler rather than a stored setting, so a
                // task removed outside the app shows as off here. The notify switch can only be
                // changed while a task is scheduled.
                if (Task != null
                    && Task.IsScheduled)
                {
                    //代理作業の作成したらローケーション測定をチェックする
                    TaskToggleSwitch.IsChecked = true;
                    //通知させるトグルスイッチオン
                    NotifyToggleSwitch.IsEnabled = true;
                }
                else
                {
                    //アプリを初めてクリックすると代理作業はまだ未作成なので、ローケーション測定のチェックをしない
                    TaskToggleSwitch.IsChecked = false;
                    //通知させるトグルスイッチオフ
                    NotifyToggleSwitch.IsEnabled = false;
                }
                //通知トグルスイッチ表示のをセットする
                if (SettingsUtil.GetNotifyEnabled())
                {
                    // The stored notify value is shown even when the switch is disabled.
                    NotifyToggleSwitch.IsChecked = true;
                }
                else
                {
                    NotifyToggleSwitch.IsChecked = false;
                }
                //サマリー情報を表示する
                InitData();
            }
            //アニメーショントグルスイッチ表示のをセットする
            if (SettingsUtil.GetAnimationEnabled())
            {
                // This runs on every navigation, including a return to the page, because
                // OnNavigatedFrom stops the animation. BeginInvoke queues Play on the dispatcher,
                // so it starts only after the current navigation work finishes.
                AnimationToggleSwitch.IsChecked = true;
                //アニメーションの開始する
                base.Dispatcher.BeginInvoke(() => BackBoard.Play());
            }
            else
            {
                // Outside a fresh navigation the flag is clear, so if this assignment or the one
                // above changes the switch, its handler runs and saves the value that was just
                // read.
                AnimationToggleSwitch.IsChecked = false;
            }
        }

        //ページ遷移時にアニメーションを停止する
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Stopping here pairs with the Play in OnNavigatedTo.
            base.OnNavigatedFrom(e);
            //アニメーションの停止する
            BackBoard.Stop();
        }

        //ページがロードされたら発生するイベントハンドラー
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            //各トグルスイッチョイベント有効にする
            ignoreToggleSwitchEvents = false;
        }

        /// <summary>
        /// サマリー情報を表示する
        /// </summary>
        void InitData()
        {
            LocationDataContext db = LocationDataContext.GetDB();

            //Dateでソートしたデータ
            var sortdatas = (from d in db.LocationDataTbl orderby d.Date ascending select d).ToList();
            // The rows are materialised by ToList, so the context is released before they are read.
            db.Dispose();

            //表示用データ
            List<string> showList = new List<string>();

            //日付が異なる場合、表示リストに追加
            foreach (var item in sortdatas)
            {
                // The custom format yields one string per calendar day. A '/' in a custom format
                // becomes the current culture's date separator, and DisplayPage parses the string
                // back with DateTime.Parse under the same culture.
                string date = item.Date.ToString("yyyy/MM/dd");
                // Rows arrive oldest first, so each day is added once, at its first row: three
                // rows on day A and one on a later day B give [A, B], which is reversed below to
                // [B, A].
                if (!showList.Contains(date))
                {
                    showList.Add(date);
                }
            }
            //逆順に並び替え
            showList.Reverse();

            //表示リストに連結
            LocationDataBox.ItemsSource = showList;
        }

        /// <summary>
        /// アドボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is recorded unless the user confirms with OK.
            MessageBoxResult result = MessageBox.Show(StringLibrary.MsgAdd, string.Empty, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                StartGeoCoordinateWatcher();
            }
        }

        /// <summary>
        /// 位置情報を開始する
        /// </summary>
        void StartGeoCoordinateWatcher()
        {
            //GeoCoordinateWatcherの開始する
            if (this.locationService == null)
            {
                // Handlers are attached only when a new service is created.
                // StopGeoCoordinateWatcher drops the reference, so each later Add builds a fresh
                // service with its own handlers instead of adding duplicates to an old one.
                this.locationService = new LocationService();


                //位置情報のステータスが変更したら、発生するイベントハンドラー
                this.locationService.StatusChanged += (object s, GeoPositionStatusChangedEventArgs e) =>
                {
                    //位置情報サービスが無効な場合
                    if (e.Status == GeoPositionStatus.Disabled)
                    {
                        //画面ロック解除
                        UnlockScreen();

                        //測定停止
                        StopGeoCoordinateWatcher();

                        // Both failure statuses end the attempt without storing anything, and they
                        // release the screen before the message box, which blocks until it is
                        // dismissed.
                        MessageBox.Show(StringLibrary.MsgDisabled);
                    }
                    //位置情報が取り得ない場合
                    else if (e.Status == GeoPositionStatus.NoData)
                    {
                        //画面ロック解除
                        UnlockScreen();

                        //測定停止
                        StopGeoCoordinateWatcher();

                        MessageBox.Show(StringLibrary.MsgNoData);
                    }
                };

                //位置情報が変更したら、発生したイベントハンドラー
                this.locationService.PositionChanged += (object s, GeoPositionChangedEventArgs<GeoCoordinate> e) =>
                {
                    //画面ロック解除
                    UnlockScreen();

                    //DBを更新する
                    LocationDataContext db = LocationDataContext.GetDB();
                    try
                    {
                        // Only the first position reported is stored, because the handler stops
                        // the service after saving. The timestamp is the phone's local time when
                        // the event is handled, not the fix's own time.
                        LocationData newData = new LocationData()
                        {
                            Date = DateTime.Now,
                            Latitude = e.Position.Location.Latitude,
                            Longitude = e.Position.Location.Longitude
                        };
                        db.LocationDataTbl.InsertOnSubmit(newData);
                        db.SubmitChanges();
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        // The context is disposed whether or not the insert succeeded, and only
                        // then is the list rebuilt from a new context.
                        db.Dispose();
                    }

                    //サマリー情報を表示する
                    InitData();

                    //不要になったら、リソースを開放する
                    StopGeoCoordinateWatcher();

                    MessageBox.Show(StringLibrary.MsgAddSuccess);
                };
            }

            // Start is called whether the service was just created or is still held from an
            // earlier Add that has not yet reported.
            this.locationService.Start();

            //画面ロック
            LockScreen();
        }


        /// <summary>
        /// 位置情報を終了する
        /// </summary>
        void StopGeoCoordinateWatcher()
        {
            // A second call finds the field null and does nothing.
            if (this.locationService != null)
            {
                this.locationService.Stop();
                // Clearing the field is what makes the next StartGeoCoordinateWatcher create a new
                // service and attach its handlers.
                this.locationService = null;
            }
        }

        /// <summary>
        /// メニュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            //ぼかし画面を一時し停止する（メニュー項目のパフォーマンスを上がるため）
            BackBoard.Pause();
        }

        /// <summary>
        /// メニュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            //ぼかし画面を再開
            BackBoard.Resume();
        }

        /// <summary>
        /// ポップメニュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(StringLibrary.MsgDelete, string.Empty, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                //Postionを取得する
                MenuItem item = sender as MenuItem;

                //Tagからデータを取得する
                string tagdate = item.Tag as string;
                // The Tag string is reduced to its calendar day, so every row of that day is
                // deleted, whatever its time.
                DateTime date = DateTime.Parse(tagdate).Date;

                //Dateでデータを削除する
                LocationDataContext db = LocationDataContext.GetDB();
                try
                {
                    //Dateでソートしたデータ
                    var sortdatas = (from d in db.LocationDataTbl
                                     where d.Date.Date == date
                                     orderby d.Date ascending
                                     select d).ToList();

                    //削除
                    db.LocationDataTbl.DeleteAllOnSubmit(sortdatas);
                    // Deleting and refreshing are separate steps: InitData runs even if
                    // SubmitChanges threw, and it shows whatever the database still holds.
                    db.SubmitChanges();
                }
                catch (Exception)
                {

                }
                finally
                {
                    db.Dispose();
                }

                //サマリー情報を表示する
                InitData();
            }
        }

        /// <summary>
        /// タップ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The tapped text is passed unchanged as ParamDate, so it must be a day string that
            // DateTime.Parse accepts, because DisplayPage.GetData parses it.
            TextBlock block = sender as TextBlock;

            //詳細ページに遷移する
            this.NavigationService.Navigate(new Uri("/DisplayPage.xaml?ParamDate=" + block.Text, UriKind.Relative));
        }

        /// <summary>
        /// 画面ロック
        /// </summary>
        void LockScreen()
        {
            //クリック無効にする
            MainPanorama.IsEnabled = false;

            //ぼかし画面を一時し停止する
            BackBoard.Pause();

            //位置情報取得中のプログレスバー表示する
            ProgressBar.Visibility = System.Windows.Visibility.Visible;
        }
        
        /// <summary>
        /// 画面ロック解除
        /// </summary>
        void UnlockScreen()
        {
            //クリック有効にする
            MainPanorama.IsEnabled = true;

            //ぼかし画面を再生する
            BackBoard.Resume();

            //位置情報取得中のプログレスバー非表示する
            ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// 位置情報のトグルスイッチ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            if (ignoreToggleSwitchEvents)
            {
                return;
            }

            //通知させるトグルスイッチオン
            NotifyToggleSwitch.IsChecked = true;
            // With the flag clear, setting IsChecked raises NotifyToggleSwitch_Checked, so turning
            // tracking on also stores notify as enabled.
            NotifyToggleSwitch.IsEnabled = true;

            StartPeriodicAgent();
        }

        /// <summary>
        /// Called only from ToggleSwitch_Checked. It leaves periodicTask pointing at the newly
        /// created task even if Add fails.
        /// </summary>
        private void StartPeriodicAgent()
        {
            //代理作業の検索
            // Obtain a reference to the period task, if one exists
            periodicTask = ScheduledActionService.Find(periodicTaskName) as PeriodicTask;

            //代理作業の作成済み場合
            if (periodicTask != null)
            {
                //代理作業の削除する
                RemoveAgent();
            }

            //代理作業の作成
            // If the task already exists and background agents are enabled for the
            // application, you must remove the task and then add it again to update
            // the schedule.
            periodicTask = new PeriodicTask(periodicTaskName);
            periodicTask.Description = StringLibrary.SettingsDescription;

            try
            {
                ScheduledActionService.Add(periodicTask);
            }
            catch (InvalidOperationException exception)
            {
                // When the scheduler rejects the task, only its message is shown; the switch
                // states set by the caller are not undone.
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// 位置情報のトグルスイッチ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            if (ignoreToggleSwitchEvents)
            {
                return;
            }

            //通知させるトグルスイッチオフ
            NotifyToggleSwitch.IsChecked = false;
            // Unchecking tracking also raises NotifyToggleSwitch_Unchecked, which stores notify as
            // disabled, and then greys the switch out.
            NotifyToggleSwitch.IsEnabled = false;

            //代理作業の削除する
            RemoveAgent();
        }

        private void RemoveAgent()
        {
            try
            {
                // Remove throws when no task of that name exists; the empty catch makes removing
                // an absent task do nothing.
                ScheduledActionService.Remove(periodicTaskName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 通知トグルスイッチ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotifyToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            if (ignoreToggleSwitchEvents)
            {
                return;
            }

            //通知をさせる
            SettingsUtil.SetNotifyEnabled(true);
        }

        /// <summary>
        /// 通知トグルスイッチ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotifyToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            // Like the Checked handler, this only writes the stored setting; the scheduled task is
            // left as it is.
            if (ignoreToggleSwitchEvents)
            {
                return;
            }

            //通知をさせない
            SettingsUtil.SetNotifyEnabled(false);
        }

        /// <summary>
        /// アニメーショントグルスイッチ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnimationToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            if (ignoreToggleSwitchEvents)
            {
                return;
            }

            //アニメーションさせる
            SettingsUtil.SetAnimationEnabled(true);
            //アニメーションの開始する
            base.Dispatcher.BeginInvoke(() => BackBoard.Play());
        }

        /// <summary>
        /// アニメーショントグルスイッチ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnimationToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            // Stop, unlike the Pause used by the menus and by screen locking, resets the
            // storyboard, so a later Play starts it from its beginning.
            if (ignoreToggleSwitchEvents)
            {
                return;
            }

            //アニメーションさせない
            SettingsUtil.SetAnimationEnabled(false);
            //アニメーションの停止する
            BackBoard.Stop();
        }

        /// <summary>
        /// マーケットに評価する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReviewButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands off to the system's store review page for this app.
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        /// <summary>
        /// 共有する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            // The share sheet lets the user pick a channel, and Title, Message and LinkUri are
            // what it posts.
            var shareLinkTask = new ShareLinkTask
            {
                Title = "OnMyWay",
                Message = StringLibrary.AboutShareMsg,
                LinkUri = new Uri("http://windowsphone.com/s?appid=YOUR_APP_ID")
            };
            shareLinkTask.Show();
        }
    }
}
