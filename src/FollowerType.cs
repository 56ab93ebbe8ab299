public enum FollowerType {
	follower,
	antifollower
}
