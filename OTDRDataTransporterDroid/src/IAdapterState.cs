/*
 * Declares the operations a list state provides, so a screen can build, refresh, query and
 * re-lay-out its adapter-backed file list through one interface.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Widget;

namespace OTDR_Data_Transporter.Droid
{
    public interface IAdapterState
    {
        /** アダプタの取得. */
        AdapterView GetAdapterView();
        /** アダプタの件数を取得. */
        int GetAdapterCount();
        /** アダプタの項目を取得. */
        ListItem  GetAdapterItem(int position);
        /**
        * 表示ファイルのリスト.
        */
        void CreateDisplayFileList(Context context, FileManager fileManager, Dictionary<string, bool> fileList, System.EventHandler onClickCheckBox);
            /** アダプタの更新. */
        void Update();
        /** ポジションのアダプタを更新. */
        void Update(int position);
        /** 画面の回転. */
        void OnScreenRotation(Context context);
    }
}
