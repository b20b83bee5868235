/*
 * Declares print settings as a struct of plain fields plus int-backed enums for port, unit,
 * alignment and fill style. Each enum's numeric values follow declaration order.
 */
namespace PrintCENET
{
	public struct PrintInfo
	{
	  public int printer;
	  public int port;
	  public int paper;
	  public int paper_width;
	  public int paper_height;
      public int color_mode;
	  public bool portrait;
	  public bool draft_mode;
	  public int left_margin;
	  public int top_margin;
	  public int right_margin;
	  public int bottom_margin;
      public int start_page;
      public int end_page;
	  
	};

	/// <summary>
	/// Values count up from -1: ASCII_IR is 0, ASCII_COM1 is 1, ASCII_FILE is 9 and ASCII_NET is
	/// 10. ASCII_COM9 then resumes at 11, so past COM8 the port number no longer equals the value.
	/// </summary>
	public enum ASCII_PORT : int
	{
		ASCII_NONE = -1,
		ASCII_IR,
		ASCII_COM1,
		ASCII_COM2,
		ASCII_COM3,
		ASCII_COM4,
		ASCII_COM5,
		ASCII_COM6,
		ASCII_COM7,
		ASCII_COM8,
		ASCII_FILE,
		ASCII_NET,
		ASCII_COM9,
		ASCII_COM10,
		ASCII_COM11,
		ASCII_COM12,
		ASCII_BTBROAD,
		ASCII_BTMSOFT,
		ASCII_LPT1,
		ASCII_USB
	};

	public enum MeasureUnit : int
	{
		kPixels = 0, 
		kInches, 
		kMillimeters, 
		kCentimeters, 
		kPoints
	};

	public enum TextHorAlign : int
	{
		hLeft = 0, 
		hRight, 
		hCenter
	};
	
	public enum TextVertAlign : int
	{
		vTop = 0, 
		vBottom, 
		vCenter
	};
	
	public enum FillStyle : int
	{
		Transparent = 0,
		Opaque
	};
}
