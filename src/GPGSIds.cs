/// <summary>
/// Holds the achievement identifiers as string constants, so callers refer to each achievement by
/// field name instead of repeating the literal value.
/// </summary>
public static class GPGSIds {

    /*
     * ACHIEVEMENTS
     */

    public const string achievement_complete_second_week = "ACHIEVEMENT_ID_COMPLETE_SECOND_WEEK";

    public const string achievement_complete_third_week = "ACHIEVEMENT_ID_COMPLETE_THIRD_WEEK";

    public const string achievement_did_anyone_else_see_that = "ACHIEVEMENT_ID_DID_ANYONE_ELSE_SEE_THAT";

    public const string achievement_employee_of_the_month = "ACHIEVEMENT_ID_EMPLOYEE_OF_THE_MONTH";

    public const string achievement_persistent_hiro = "ACHIEVEMENT_ID_PERSISTENT_HIRO";

    public const string achievement_ya_blew_it = "ACHIEVEMENT_ID_YA_BLEW_IT";

    public const string achievement_complete_first_week = "ACHIEVEMENT_ID_COMPLETE_FIRST_WEEK";

    public const string achievement_hard_working_hiro = "ACHIEVEMENT_ID_HARD_WORKING_HIRO";

    public const string achievement_great_job_hiro = "ACHIEVEMENT_ID_GREAT_JOB_HIRO";

    public const string achievement_eco_friendly_factory = "ACHIEVEMENT_ID_ECO_FRIENDLY_FACTORY";
}
