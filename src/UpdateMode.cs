public enum UpdateMode {
	always,
	doubleScreen,
	onlyOnScreen
}
