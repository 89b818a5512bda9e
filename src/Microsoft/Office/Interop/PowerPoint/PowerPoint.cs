/*
 * Declares the part of the PowerPoint automation object model that PowerPointController drives. A
 * slide show window exposes a view, whose methods move between slides and whose State, timing and
 * position properties are read or set. Slides, Shapes, TextFrame and TextRange lead from a slide
 * to its title and notes text. Members carry the dispatch IDs used for the COM calls, and
 * TypeIdentifier marks each type as equivalent to the PowerPoint type with that identity.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Office.Core;
namespace Microsoft.Office.Interop.PowerPoint
{
	[ComImport, Guid("91493462-5A91-11CF-8700-00AA0060263B")]
	[DefaultMember("Item")]
	[TypeIdentifier()]
	public interface Presentations : Collection, System.Collections.IEnumerable
	{
		#region Properties

		[DispId(11)]
		int Count
		{

			[DispId(11)]
			get;
		}

		#endregion Properties
	}

	[TypeIdentifier()]
	[ComImport, Guid("91493479-5A91-11CF-8700-00AA0060263B")]
	public interface Shape
	{
		#region Properties

		[DispId(121)]
		TextFrame TextFrame	
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(121)]
			get;
		}

		/// <summary>
		/// GetSlideTitle and GetSlideComments compare this to msoTrue before they read TextFrame.
		/// </summary>
		[DispId(2014)]
		MsoTriState HasTextFrame
		{

			[DispId(2014)]
			get;
		}

		[DispId(115)]
		string Name
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(115)]
			get;
			[DispId(115)]
			[param: MarshalAs(UnmanagedType.BStr), In]
			set;
		}

		#endregion Properties
	}

	[DefaultMember("Item")]
	[TypeIdentifier()]
	[ComImport, Guid("91493475-5A91-11CF-8700-00AA0060263B")]
	public interface Shapes : System.Collections.IEnumerable
	{
		#region Methods

		/// <summary>
		/// DispId -4 is the standard COM new-enumerator ID; the custom marshaler wraps the returned
		/// enumerator as an IEnumerator, which lets GetSlideComments run foreach over a notes
		/// page's Shapes.
		/// </summary>
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new System.Collections.IEnumerator GetEnumerator();	

		#endregion Methods

		#region Properties

		[DispId(2004)]
		MsoTriState HasTitle
		{

			[DispId(2004)]
			get;
		}

		[DispId(2006)]
		Shape Title
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(2006)]
			get;
		}

		#endregion Properties
	}

	[TypeIdentifier()]
	[ComImport, Guid("91493459-5A91-11CF-8700-00AA0060263B")]
	public interface SlideShowView
	{
		#region Methods

		[DispId(2017)]
		void First();

		[DispId(2018)]
		void Last();

		[DispId(2019)]
		void Next();

		[DispId(2020)]
		void Previous();

		[DispId(2021)]
		void GotoSlide([In] Int32 Index, [In] MsoTriState ResetSlide = MsoTriState.msoTrue);

		#endregion Methods

		#region Properties

		/// <summary>
		/// ToggleBlackScreen and ToggleWhiteScreen set this to switch between a running show and a
		/// blank screen.
		/// </summary>
		[DispId(2006)]
		PpSlideShowState State
		{

			[DispId(2006)]
			get;
			[DispId(2006)]
			[param: In]
			set;
		}

		/// <summary>
		/// Elapsed seconds as a float; GetPresentationTime wraps it with TimeSpan.FromSeconds.
		/// </summary>
		[DispId(2008)]
		float PresentationElapsedTime
		{

			[DispId(2008)]
			get;
		}

		[DispId(2009)]
		float SlideElapsedTime
		{

			[DispId(2009)]
			get;
			[DispId(2009)]
			[param: In]
			set;
		}

        /// <summary>
        /// Position within the running show; GetCurrentSlide returns it, and GetCurrentSlideTitle
        /// uses it as a Slides index.
        /// </summary>
        [DispId(2027)]
        Int32 CurrentShowPosition
        {

            [DispId(2027)]
            get;
        }

		#endregion Properties
	}

	[TypeIdentifier()]
	[ComImport, Guid("91493453-5A91-11CF-8700-00AA0060263B")]
	public interface SlideShowWindow
	{
		#region Properties

		[DispId(2003)]
		SlideShowView View
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(2003)]
			get;
		}

		#endregion Properties
	}

	[DefaultMember("Item")]
	[TypeIdentifier()]
	[ComImport, Guid("91493456-5A91-11CF-8700-00AA0060263B")]
	public interface SlideShowWindows : Collection, System.Collections.IEnumerable
	{
		#region Properties

		[DispId(11)]
		int Count
		{

			[DispId(11)]
			get;
		}

		#endregion Properties
	}

	[TypeIdentifier()]
	[ComImport, Guid("91493469-5A91-11CF-8700-00AA0060263B")]
	public interface Slides : Collection, System.Collections.IEnumerable
	{
		#region Properties

		[DispId(11)]
		int Count
		{

			[DispId(11)]
			get;
		}

		/// <summary>
		/// Index is marshalled as a VARIANT; the controller passes 1-based ints from 1 to Count.
		/// </summary>
		Slide this[[MarshalAs(UnmanagedType.Struct), In] Object Index]
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(0)]
			get;
		}

		#endregion Properties
	}

	[TypeIdentifier()]
	[ComImport, Guid("91493484-5A91-11CF-8700-00AA0060263B")]
	public interface TextFrame
	{
		#region Properties

		[DispId(2003)]
		MsoTriState HasText	
		{

			[DispId(2003)]
			get;
		}

		[DispId(2004)]
		TextRange TextRange	
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(2004)]
			get;
		}

		#endregion Properties
	}

	[DefaultMember("Text")]
	[TypeIdentifier()]
	[ComImport, Guid("9149348F-5A91-11CF-8700-00AA0060263B")]
	public interface TextRange : Collection, System.Collections.IEnumerable
	{
		#region Properties

		/// <summary>
		/// Default member (DispId 0); GetSlideComments replaces each \r in it with \n.
		/// </summary>
		[DispId(0)]
		string Text
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(0)]
			get;
			[DispId(0)]
			[param: MarshalAs(UnmanagedType.BStr), In]
			set;
		}

		#endregion Properties
	}
}




#pragma warning disable 108, 114, 1591


namespace Microsoft.Office.Interop.PowerPoint
{
	/// <summary>
	/// The toggle methods reference only ppSlideShowRunning, ppSlideShowBlackScreen and
	/// ppSlideShowWhiteScreen; any state other than running is set back to running.
	/// </summary>
	[TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.PpSlideShowState")]
	public enum PpSlideShowState
	{
		ppSlideShowRunning = 1,
		ppSlideShowPaused = 2,
		ppSlideShowBlackScreen = 3,
		ppSlideShowWhiteScreen = 4,
		ppSlideShowDone = 5
	}
}


#pragma warning restore 108, 114, 1591
