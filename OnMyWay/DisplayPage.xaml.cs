/*
 * Shows every location recorded on one day, chosen by the ParamDate query value, as time-labelled
 * pushpins on a map and as a list. OnNavigatedTo reads the value, GetData loads that day's rows
 * oldest first, and InitMap turns them into DisplayLocation items and centres the map on the
 * newest. The same list is then reversed in place, so the list shows newest first. Two mode
 * buttons switch the map between road and aerial imagery, and tapping a pin recentres the map on
 * it.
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
using Microsoft.Phone.Controls.Maps;
using System.Net.NetworkInformation;
using System.Threading;
using Common;
using Common.Database;

namespace OnMyWay
{
    public partial class DisplayPage : PhoneApplicationPage
    {
        /// <summary>
        /// コンストラクター
        /// </summary>
        public DisplayPage()
        {
            // InitializeComponent must run first, because Map is created by the XAML it loads.
            InitializeComponent();

            //テキストと地図に言語カルチャ
            this.Map.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
        }

        /// <summary>
        /// ページ遷移するときに発生するイベント
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            //クリックしたデータの表示
            string outputDate;
            // Without a ParamDate value the page keeps its empty title, map and list.
            if (this.NavigationContext.QueryString.TryGetValue("ParamDate", out outputDate))
            {
                //日時を表示する
                this.LayoutPivot.Title = outputDate;

                //データを取得する
                List<LocationData> datas = GetData(outputDate);

                //アイテムに連結する
                InitMap(datas);

                //サマリーデータの表示
                //逆順に並び替え
                datas.Reverse();
                // InitMap has already read the list before this reversal, so its last item was the
                // newest point; reversing first would centre the map on the oldest one.
                this.LocationDataBox.ItemsSource = datas;
            }
        }

        /// <summary>
        /// データを取得する
        /// </summary>
        /// <param name="paramDate"></param>
        /// <returns></returns>
        List<LocationData> GetData(string paramDate)
        {
            // Only the calendar day is kept, so the query matches every row whose timestamp falls
            // anywhere in that day, whatever its time. The string is parsed with the current
            // culture.
            DateTime date = DateTime.Parse(paramDate).Date;

            //DBからデータを取得する
            LocationDataContext db = LocationDataContext.GetDB();
            //Dateでソートしたデータ
            var sortdatas = (from d in db.LocationDataTbl
                             where d.Date.Date == date
                             orderby d.Date ascending
                             select d).ToList();

            // ToList above has already run the query, so the returned rows stay readable after the
            // context is disposed.
            db.Dispose();

            return sortdatas;
        }

        /// <summary>
        /// 地図
        /// </summary>
        /// <param name="datas"></param>
        private void InitMap(List<LocationData> datas)
        {
            List<DisplayLocation> listDisplays = new List<DisplayLocation>();
            // Each row needs both coordinates set, because Value on a null Latitude or Longitude
            // throws InvalidOperationException. The pin label is only the row's time, since the
            // page title already shows the day.
            foreach (var item in datas)
            {
                //Pushpinのデータを作る
                DisplayLocation displayLocation = new DisplayLocation()
                {
                    Location = new GeoCoordinate(item.Latitude.Value, item.Longitude.Value),
                    Content = item.Date.ToShortTimeString()
                };

                //リストに連結する
                listDisplays.Add(displayLocation);
            }
            //アイテムのソールを連結させる
            this.MapItemsControl.ItemsSource = listDisplays;

            //show the last node
            DisplayLocation lastDisplay = listDisplays.LastOrDefault();
            // A day with no rows has no pushpin, and the map keeps its centre.
            if (lastDisplay != null)
            {
                this.Map.Center = lastDisplay.Location;
            }

            //mode?
            if (Map.Mode is AerialMode)
            {
                // Checking a button also raises its Checked handler, which assigns a new mode of
                // the same kind, so the buttons start in step with the map's current imagery.
                AerialMode.IsChecked = true;
            }
            else
            {
                RoadMode.IsChecked = true;
            }
        }

        /// <summary>
        /// ピンをクリックしたら、発生するイベント
        /// </summary>
        /// <param name="e"></param>
        private void Pushpin_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Only the map centre moves; the zoom level is left as it is.
            Pushpin pushpin = sender as Pushpin;
            //ピンの位置から地図を表示する
            this.Map.Center = pushpin.Location;
        }

        /// <summary>
        /// 道路
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RoadMode_Checked(object sender, RoutedEventArgs e)
        {
            //地図の画像を変更する
            Map.Mode = new RoadMode();
        }

        /// <summary>
        /// 空中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AerialMode_Checked(object sender, RoutedEventArgs e)
        {
            //地図の画像を変更する
            Map.Mode = new AerialMode(true);
        }
    }

    /// <summary>
    /// Locationの情報を表示するオブジェクト
    /// </summary>
    public class DisplayLocation
    {
        /// <summary>
        /// 位置情報
        /// </summary>
        public GeoCoordinate Location { get; set; }
        /// <summary>
        /// 文字
        /// </summary>
        public string Content { get; set; }
    }
}
