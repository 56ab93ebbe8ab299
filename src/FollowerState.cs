public enum FollowerState {
	unknown,
	idle,
	scriptedMovement,
	followingHero,
	attacking
}
