public enum PowerupType {
	heroHeal
}
