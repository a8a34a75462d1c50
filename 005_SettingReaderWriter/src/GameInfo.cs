namespace Setting_ReaderWriter {
    public enum Resolution {
        _800x600 = 0,
        _1280x720 = 1,
    }
    public enum WindowMode { Window = 0, FullScreen = 1, }
    
    public enum SelectedUnitsAndMouseOver {
        SelectedUnitsAndMouseOver,
        Default/*デフォのように*/,
        OnlySelecting/*選択中のみ*/,
    }
}
