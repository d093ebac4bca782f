using System;
using System.Collections.Generic;

namespace DataStreamParser.Xls.Biff
{
	/// <summary>
	/// Abstract: only derived types can be created, through the protected constructor.
	/// </summary>
	abstract class PTG
	{
		public int Size;

		protected PTG()
		{
		}

		/// <summary>
		/// Token codes are single bytes. Codes with no member here (0x18, 0x30-0x38, 0x3E, 0x3F,
		/// 0x50-0x57, 0x5E, 0x5F, 0x70-0x77, above 0x7D) still cast without error but match no
		/// member, so a switch over this type needs a default.
		/// </summary>
		public enum PTGType : byte
		{
			ptgExp = 0x1, // byte expression follows
			ptgTbl = 0x2, // byte table follows
			ptgAdd = 0x3, // addition
			ptgSub = 0x4, // subtraction
			ptgMul = 0x5, // multiplication
			ptgDiv = 0x6, // division
			ptgPower = 0x7, // exponentiation
			ptgConcat = 0x8, // concatenation
			ptgLT = 0x9, // less than
			ptgLE = 0xA, // less than or equal
			ptgEQ = 0xB, // equal
			ptgGE = 0xC, // greater or equal
			ptgGT = 0xD, // greater than
			ptgNE = 0xE, // not equal
			ptgIsect = 0xF, // intersection
			ptgUnion = 0x10, // union
			ptgRange = 0x11, // range 
			ptgUplus = 0x12, // unary plus
			ptgUminus = 0x13, // unary minus
			ptgPercent = 0x14, // percent
			ptgParen = 0x15, // parenthesis
			ptgMissArg = 0x16, // missing arg
			ptgStr = 0x17, // string
			ptgAttr = 0x19, // special attribute
			ptgSheet = 0x1A, // sheet (obsolete)
			ptgEndSheet = 0x1B, // End Sheet (obsolete)
			ptgErr = 0x1C, // Error Value
			ptgBool = 0x1D, // Boolean
			ptgInt = 0x1E, // Integer
			ptgNum = 0x1F, // Number
			ptgArray = 0x20, // Array Constant
			ptgFunc = 0x21, // Function
			ptgFuncVar = 0x22, // Function with Variable number of params
			ptgName = 0x23, // named name
			ptgRef = 0x24, // relative reference
			ptgArea = 0x25, // area reference
			ptgMemArea = 0x26, // If each token in subexpression need memory allocation
			ptgMemErr = 0x27, // like ptgMemArea
			ptgMemNoMem = 0x28, // No Memory
			ptgMemFunc = 0x29,
			ptgRefErr = 0x2A, // Deleted reference
			ptgAreaErr = 0x2B, // deleted area
			ptgRefN = 0x2C, // Relative reference with signed offset
			ptgAreaN = 0x2D, // Relative Area with signed offsets
			ptgMemAreaN = 0x2E, // Obsolete Optimized structure
			ptgMemNoMemN = 0x2F, // Obsolete Optimized structure
			ptgNameX = 0x39, // external name
			ptgRef3d = 0x3A, // Reference to other sheet
			ptgArea3d = 0x3B, // Area reference to other sheet
			ptgRefErr3d = 0x3C, // deleted reference to other sheet
			ptgAreaErr3d = 0x3D, // deleted area to other sheet
			/// <summary>
			/// From here each member repeats a code from 0x20-0x3D with 0x20 added, e.g. ptgRef
			/// 0x24 becomes ptgRefV 0x44 and ptgArea3d 0x3B becomes ptgArea3dV 0x5B.
			/// </summary>
			ptgArrayV = 0x40, // Array Constant, return value class is T
			ptgFuncV = 0x41, // Function, return value class is T
			ptgFuncVarV = 0x42, // Variable params function, return value class is T
			ptgNameV = 0x43, // named name, return value class is T
			ptgRefV = 0x44, // relative reference, return value class is T
			ptgAreaV = 0x45, // area reference, return value class is T
			ptgMemAreaV = 0x46, // If each token in subexpression need memory allocation
			ptgMemErrV = 0x47, // like ptgMemArea
			ptgMemNoMemV = 0x48, // No Memory
			ptgMemFuncV = 0x49,
			ptgRefErrV = 0x4A, // Deleted reference
			ptgAreaErrV = 0x4B, // deleted area
			ptgRefNV = 0x4C, // Relative reference with signed offset
			ptgAreaNV = 0x4D, // Relative Area with signed offsets
			ptgMemAreaNV = 0x4E, // Obsolete Optimized structure
			ptgMemNoMemNV = 0x4F, // Obsolete Optimized structure
			ptgFuncCEV = 0x58, // Function Through Call Engine, return value class is T
			ptgNameXV = 0x59, // external name, return value class is T
			ptgRef3dV = 0x5A, // Reference to other sheet, return value class is T
			ptgArea3dV = 0x5B, // Area reference to other sheet, return value class is T
			ptgRefErr3dV = 0x5C, // deleted reference to other sheet, return value class is T
			ptgAreaErr3dV = 0x5D, // deleted area to other sheet
			/// <summary>
			/// Each member here is the matching base code plus 0x40, e.g. ptgRef 0x24 becomes
			/// ptgRefA 0x64 and ptgArea3d 0x3B becomes ptgArea3dA 0x7B.
			/// </summary>
			ptgArrayA = 0x60, // Array Constant, return value class is A
			ptgFuncA = 0x61, // Function, return value class is A
			ptgFuncVarA = 0x62, // Variable params function, return value class is A
			ptgNameA = 0x63, // named name, return value class is A
			ptgRefA = 0x64, // relative reference, return value class is A
			ptgAreaA = 0x65, // area reference, return value class is A
			ptgMemAreaA = 0x66, // If each token in subexpression need memory allocation
			ptgMemErrA = 0x67, // like ptgMemArea
			ptgMemNoMemA = 0x68, // No Memory
			ptgMemFuncA = 0x69,
			ptgRefErrA = 0x6A, // Deleted reference
			ptgAreaErrA = 0x6B, // deleted area
			ptgRefNA = 0x6C, // Relative reference with signed offset
			ptgAreaNA = 0x6D, // Relative Area with signed offsets
			ptgMemAreaNA = 0x6E, // Obsolete Optimized structure
			ptgMemNoMemNA = 0x6F, // Obsolete Optimized structure
			ptgFuncCEA = 0x78, // Function Through Call Engine, return value class is A
			ptgNameXA = 0x79, // external name, return value class is A
			ptgRef3dA = 0x7A, // Reference to other sheet, return value class is A
			ptgArea3dA = 0x7B, // Area reference to other sheet, return value class is A
			ptgRefErr3dA = 0x7C, // deleted reference to other sheet, return value class is A
			ptgAreaErr3dA = 0x7D, // deleted area to other sheet
		}

		/// <summary>
		/// A separate byte space from PTGType: eptgElfLel and ptgExp are both 0x01, so a byte must
		/// be read against the right enum.
		/// </summary>
		public enum ExtPTGType : byte
		{
			eptgElfLel = 0x01, // An Excel List reference returning a scalar
			eptgElfRw = 0x02, // Specifies row-relative cell references
			eptgElfCol = 0x03, // Specifies column-relative cell references
			eptgElfRwV = 0x06, // An Excel List row number, including possible header and totals rows. Subsequent operations may be required to evaluate the row field correctly.
			eptgElfColV = 0x07, // An Excel List column, including possible header and totals rows. Subsequent operations may be required to evaluate the column field correctly.
			eptgElfRadical = 0x0A, // A reference to a cell or range.
			eptgElfRadicalS = 0x0B, // A relative reference to a cell or range.
			eptgElfRwS = 0x0C, // An Excel List reference returning a row vector
			eptgElfColS = 0x0D, // An Excel List reference returning a column vector
			eptgElfRwSV = 0x0E, // An Excel List row number. Subsequent operations may be required to evaluate the row field correctly.
			eptgElfColSV = 0x0F, // An Excel List column. Subsequent operations may be required to evaluate the column field correctly.
			eptgElfRadicalLel = 0x10, // A reference to a name, possibly in an Excel List.
			eptgSxName = 0x1D, // An External Data Range
		}
	}
}
