/*
 * Holds six enums for user profile attributes and connection type. Their values are numbered from
 * zero in declaration order, and lowercase names such as three_g keep their underscores.
 */
namespace FyberPlugin {
	public enum UserEducation {
		other,
		none,
		high_school,
		in_college,
		some_college,
		associates,
		bachelors,
		masters,
		doctorate
	}

	public enum UserEthnicity {
		asian,
		black,
		hispanic,
		indian,
		middle_eastern,
		native_american,
		pacific_islander,
		white,
		other
	}

	public enum UserGender {
		male,
		female,
		other
	}

	public enum UserMaritalStatus {
		single,
		relationship,
		married,
		divorced,
		engaged
	}

	public enum UserSexualOrientation {
		straight,
		bisexual,
		gay,
		unknown
	}

	public enum UserConnection {
		wifi,
		three_g
	}
	
}
