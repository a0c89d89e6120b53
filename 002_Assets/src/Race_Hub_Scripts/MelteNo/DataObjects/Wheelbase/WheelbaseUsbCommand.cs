/*
 * Values for the command byte that follows the report id. Several requests pair with a reply one
 * higher, e.g. status 1 with reply_status 2, and get_profile 22 with reply_profile 23.
 */
namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Commands of the outgoing report of a wheelbase.
	/// </summary>
	public enum WheelbaseUsbCommand : byte
	{
		status = 1,
		reply_status = 2,
		save = 3,
		reload_from_flash = 4,
		restart_drive = 5,
		bootloader = 6,
		set_settings = 7,
		activeprofile = 8,
		defaultprofile = 9,
		numberofprofiles = 10,
		get_profile_header = 11,
		requestprofileheaderdata = 12,
		set_wheel_center_here = 13,
		goto_test_mode = 14,
		set_all_leds = 15,
		set_led_sequence = 16,
		set_360_state = 17,
		get_calvelin_status = 18,
		reply_calvelin_status = 19,
		can_device_comm = 20,
		/// <summary>
		/// This reply is 51, not one above can_device_comm.
		/// </summary>
		can_device_comm_reply = 51,
		get_profile = 22,
		reply_profile = 23,
		set_profile = 24,
		get_all_leds = 25,
		reply_all_leds = 26,
		start_read_drive_params = 151,
		read_drive_params = 152,
		reply_drive_params = 153
	}
}
