/*
 * Lets the user pick one Vip from the list that VipService.SelectAll returns, filtering it as they
 * type, and hands the choice to the DoSelectVip callback. The list is read once in the constructor
 * and kept in _vips, so Vips changed later only show in a new window. Each keystroke rebuilds the
 * shown list from that copy. Double-click, the confirm button and Enter all end in DoSelect, which
 * closes the window before it calls the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenlaDex.vip.model;
using RenlaDex.vip.service;

namespace RenlaDex.vip.window
{
    /// <summary>
    /// VipListPopupWindow.xaml 的交互逻辑：从本地买方列表中选择一个买方，按编号、名称或拼音搜索
    /// </summary>
    public partial class VipListPopupWindow : Window
    {
        /// <summary>
        /// 选中买方后的回调
        /// </summary>
        public Action<Vip> DoSelectVip;

        /// <summary>
        /// Full unfiltered list. Search always filters this copy rather than the items on show, so
        /// clearing the box brings back every Vip.
        /// </summary>
        private readonly List<Vip> _vips;

        public VipListPopupWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;

            // 设置宽高
            double unit = (double) Application.Current.Resources["BasicFontSize"];
            Width = unit * 20;
            Height = unit * 28;

            _vips = VipService.SelectAll();
            VipListBox.ItemsSource = _vips;
            SearchTextBox.Focus();
        }

        private void HeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 按编号、名称或拼音过滤，并选中第一个
        /// </summary>
        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Code and name match case-sensitively and pinyin ignores case. Null fields count as
            // empty, so they never match a non-empty key.
            var key = SearchTextBox.Text.Trim();
            VipListBox.ItemsSource = key == string.Empty
                ? _vips
                : _vips.Where(v => (v.VipCode ?? "").Contains(key) || (v.VipName ?? "").Contains(key)
                                     || (v.Pinyin ?? "").ToLower().Contains(key.ToLower())).ToList();
            // Preselecting the first match lets Enter pick it straight away. With no match the
            // index is -1, and DoSelect then does nothing.
            VipListBox.SelectedIndex = VipListBox.Items.Count > 0 ? 0 : -1;
        }

        private void VipListBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DoSelect();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            DoSelect();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_OnKeyDown(object sender, KeyEventArgs e)
        {
            // The handler is on the window, so Enter also selects while the caret is in the search
            // box.
            if (e.Key == Key.Return)
            {
                DoSelect();
            }
        }

        private void DoSelect()
        {
            var vip = VipListBox.SelectedItem as Vip;
            // With nothing selected the window stays open.
            if (vip == null)
            {
                return;
            }

            // The window is closed before the optional callback runs, so the callback can open
            // other windows without this one on top.
            Close();
            if (DoSelectVip != null)
            {
                DoSelectVip(vip);
            }
        }
    }
}
