/*
 * Drives a running SolidWorks session through late-bound COM calls to walk the views of the active
 * drawing, and adds Win32 helpers for finding and resizing a window. Each view method attaches to
 * a session by process ID when MultiSession is set, and otherwise, or when that yields null,
 * creates one with CreateSWObject(false). It then skips the first entry from GetFirstView, which
 * SolidWorks reports as the sheet, and follows GetNextView until null. ErrorRoutine marks only the
 * attach call, so the catch blocks swallow failures from that call and rethrow every other
 * exception.
 */
using Microsoft.VisualBasic;
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace swBackOfficeTask {
    public class modDrawingViews {
        [DllImport("user32", EntryPoint = "GetWindowRect", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int GetWindowRect(int hwnd, ref modMainClassMod.RECT lpRect);
        /// <summary>
        /// Selects each view by its centre position and counts them, then cuts the selection,
        /// pastes it onto a new sheet and undoes the work; returns false both on success and when
        /// attaching fails.
        /// </summary>
        public static bool GetDrawingViews(ref int glbProcessID, ref bool MultiSession) {

            string ErrorRoutine = null;
            dynamic swApp = null;
            dynamic ActiveDoc = null;
            dynamic ActiveDrawingView;
            double x_linear;
            double y_linear;
            Int16 i;

            modMainClassMod myclass = new modMainClassMod();
            try {
                // ErrorRoutine is cleared straight after MyCreateObj succeeds, so a later failure
                // is not mistaken for an attach failure.
                if (MultiSession == true) {
                    ErrorRoutine = "Err_MyCreateObject";
                    swApp = modMainClassMod.MyCreateObj(glbProcessID);
                    ErrorRoutine = null;
                }

                //  Get the new SolidWorks object and create the object. Flag is only used if it doesn't exist a second time.
                if (swApp == null) {
                    swApp = myclass.CreateSWObject(false);
                }

                ActiveDoc = swApp.ActiveDoc;
                i = 0;

                // The body runs only when the type check against swDocDRAWING passes; otherwise
                // the method returns false without touching the document.
                if (ActiveDoc.GetType().Equals((int)swDocumentTypes_e.swDocDRAWING)) {
                    ActiveDrawingView = ActiveDoc.GetFirstView;
                    ActiveDrawingView = ActiveDrawingView.GetNextView;
                    if (ActiveDrawingView != null) {
                        // Position holds the view's x and y on the sheet, which SelectByID uses to
                        // hit the view.
                        while (ActiveDrawingView != null) {
                            object[] position = (object[])ActiveDrawingView.position;
                            x_linear = (double)position[0];
                            y_linear = (double)position[1];
                            ActiveDoc.andSelectByID("", "DRAWINGVIEW", x_linear, y_linear, 0);
                            ActiveDrawingView = ActiveDrawingView.GetNextView;
                            // Convert.ToInt16 throws OverflowException if the count passes 32767,
                            // which the catch then rethrows.
                            i = Convert.ToInt16((i + 1));
                        }

                        ActiveDoc.EditCut();
                        // Sheet width and height are in metres: 0.2794 by 0.2159 is 11 by 8.5
                        // inches.
                        ActiveDoc.NewSheet3("TestSheetMFD", 0, 13, 1, 5, 0, "*.drt", 0.2794, 0.2159, "Default");
                        // The point (0.01, 0.01) lies near the sheet's lower-left corner, so the
                        // click selects the new sheet rather than a view.
                        ActiveDoc.SelectByID("", "SHEET", 0.01, 0.01, 0);
                        ActiveDoc.Paste();
                        // The undo count grows with the views walked: with 3 views, 5 steps are
                        // undone.
                        ActiveDoc.EditUndo(i + 2);
                    }
                }
                swApp = null;
                ActiveDoc = null;

                return false;
            }
            catch {
                if (ErrorRoutine == "Err_MyCreateObject") {
                    //  Error handling section
                    swApp = null;
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Walks and selects every view like GetDrawingViews, but performs no edit afterwards;
        /// returns false on success and true when attaching to the session fails.
        /// </summary>
        public static bool InsertBOMPerView(ref int glbProcessID, ref bool MultiSession) {

            string ErrorRoutine = null;
            dynamic swApp = null;
            dynamic ActiveDoc = null;
            dynamic ActiveDrawingView;
            double x_linear;
            double y_linear;
            Int16 i;

            modMainClassMod myclass = new modMainClassMod();
            try {
                if (MultiSession == true) {
                    ErrorRoutine = "Err_MyCreateObject";
                    swApp = modMainClassMod.MyCreateObj(glbProcessID);
                    ErrorRoutine = null;
                }

                //  Get the new SolidWorks object and create the object. Flag is only used if it doesn't exist a second time.
                if (swApp == null) {
                    swApp = myclass.CreateSWObject(false);
                }

                ActiveDoc = swApp.ActiveDoc;
                i = 0;
                if (ActiveDoc.GetType().Equals((int)swDocumentTypes_e.swDocDRAWING)) {

                    ActiveDrawingView = ActiveDoc.GetFirstView;
                    ActiveDrawingView = ActiveDrawingView.GetNextView;
                    while (ActiveDrawingView != null) {
                        object[] position = (object[])ActiveDrawingView.position;
                        x_linear = (double)position[0];
                        y_linear = (double)position[1];
                        ActiveDoc.SelectByID("", "DRAWINGVIEW", x_linear, y_linear, 0);

                        ActiveDrawingView = ActiveDrawingView.GetNextView;
                        i = Convert.ToInt16((i + 1));
                    }
                }
                swApp = null;
                ActiveDoc = null;
                return false;
            }
            catch {
                if (ErrorRoutine == "Err_MyCreateObject") {
                    //  Error handling section
                    swApp = null;
                    return true;
                }
                throw;
            }
        }

        /// <summary>
        /// Counts the views, then for each one sketches a vertical centreline through the view's
        /// origin, creates a section view from it and undoes both steps.
        /// </summary>
        public static bool SectionView(ref int glbProcessID, ref bool MultiSession) {

            string ErrorRoutine = null;
            dynamic swApp = null;
            dynamic ActiveDoc;
            dynamic ActiveDrawingView;
            dynamic NextView;
            object x_pos = null;
            object y_pos = null;
            double x_corner = 0;
            double y_corner = 0;
            double x_corner_topright = 0;
            double y_corner_topright = 0;
            double width = 0;
            double height = 0;
            object viewAsheetscale = null;

            Int16 i;

            modMainClassMod myclass = new modMainClassMod();
            try {
                if (MultiSession == true) {
                    ErrorRoutine = "Err_MyCreateObject";
                    swApp = modMainClassMod.MyCreateObj(glbProcessID);
                    ErrorRoutine = null;
                }

                //  Get the new SolidWorks object and create the object. Flag is only used if it doesn't exist a second time.
                if (swApp == null) {
                    swApp = myclass.CreateSWObject(false);
                }

                ActiveDoc = swApp.ActiveDoc;

                if (ActiveDoc.GetType().Equals((int)swDocumentTypes_e.swDocDRAWING)) {
                    i = 0;
                    NextView = ActiveDoc.GetFirstView;
                    NextView = NextView.GetNextView;
                    // The first pass only counts views so that the second pass can run a fixed
                    // number of iterations from the start of the list.
                    if (NextView != null) {
                        while (NextView != null) {
                            NextView = NextView.GetNextView;
                            i = Convert.ToInt16((i + 1));
                        }

                        ActiveDrawingView = ActiveDoc.GetFirstView;
                        ActiveDrawingView = ActiveDrawingView.GetNextView;

                        for (int viewCount = 1; viewCount <= i; viewCount++) {
                            // GetOutline gives the view's bounding box on the sheet as xmin, ymin,
                            // xmax, ymax.
                            object[] pos = (object[])ActiveDrawingView.GetOutline;
                            x_corner = (double)pos[0];
                            y_corner = (double)pos[1];
                            x_corner_topright = (double)pos[2];
                            y_corner_topright = (double)pos[3];
                            width = (x_corner_topright - x_corner) / 2;
                            height = y_corner_topright - y_corner;

                            // Element 2 of the transform is the view scale, used below to turn
                            // sheet lengths into view-sketch lengths.
                            viewAsheetscale = ((object[])ActiveDrawingView.GetXform)[2];

                            object[] position = (object[])ActiveDrawingView.position;
                            x_pos = (double)position[0];
                            y_pos = (double)position[1];

                            ActiveDoc.SelectByID("", "DRAWINGVIEW", x_pos, y_pos, 0);
                            ActiveDoc.EditSketch();
                            // Dividing by the scale makes the line span the view's full height in
                            // model units: a 0.1 m tall outline at scale 0.5 gives a line from
                            // -0.1 to 0.1.
                            ActiveDoc.CreateCenterLineVB(0, -height / 2 * (1 / (double)viewAsheetscale), 0, 0, height / 2 * (1 / (double)viewAsheetscale), 0);
                            // The section view is placed at the outline's top-right corner.
                            ActiveDoc.CreateSectionViewAt(x_corner_topright, y_corner_topright, 0, 0, 0);
                            ActiveDoc.EditUndo(2);
                            ActiveDrawingView = ActiveDrawingView.GetNextView;
                        }
                    }
                }
                swApp = null;
                ActiveDoc = null;

                return false;
            }
            catch {
                if (ErrorRoutine == "Err_MyCreateObject") {
                    //  Error handling section
                    swApp = null;
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Climbs GetParent until it returns 0, keeping the last non-zero handle as the top-level
        /// window, then takes that window's first child (GW_CHILD, 5) and the last sibling at that
        /// level (GW_HWNDLAST, 1).
        /// </summary>
        public static int GetPrintPreviewHandle(ref int ViewHandle) {

            int Hand = 0;
            Hand = ViewHandle;
            // If ViewHandle starts at 0 the loop is skipped and GetWindow is called with 0.
            while (Hand != 0) {
                ViewHandle = Hand;
                //  Get parent handle
                Hand = modMainClassMod.GetParent(ViewHandle);
            }
            //  Get child window
            ViewHandle = modMainClassMod.GetWindow(ViewHandle, 5);
            //  Get last window at that level
            ViewHandle = modMainClassMod.GetWindow(ViewHandle, 1);
            return ViewHandle;
        }
        /// <summary>
        /// Keeps the window's offset from its parent, resizes it to 906 by 831 pixels, and waits
        /// three seconds; returns 0 on success and 1 if any step throws.
        /// </summary>
        public int ResizeBitmap(int ViewHandle) {

            int functionReturnValue = 0;
            try {
                object X_Position = null;
                object Y_Position = null;
                modMainClassMod.RECT SWRect = default(modMainClassMod.RECT);
                modMainClassMod.RECT ViewHandleRect = default(modMainClassMod.RECT);
                System.DateTime WaitTill = System.DateTime.MinValue;

                modMainClassMod.GetWindowRect(modMainClassMod.GetParent(ViewHandle), ref SWRect);
                modMainClassMod.GetWindowRect(ViewHandle, ref ViewHandleRect);
                // The offset is the gap between the two window rectangles' corners: a view at left
                // 150 inside a parent at left 100 moves to x 50.
                X_Position = (ViewHandleRect.Left_Renamed - SWRect.Left_Renamed);
                Y_Position = ViewHandleRect.Top - SWRect.Top;
                modMainClassMod.MoveWindow(ViewHandle, (int)X_Position, (int)Y_Position, 906, 831, 1);

                WaitTill = System.DateTime.Now;
                // DoEvents keeps pumping messages during the wait so the resized window can
                // repaint before the method returns.
                while (SimulateDateDiff.DateDiff(SimulateDateDiff.DateInterval.Second, WaitTill, System.DateTime.Now) < 3) {
                    Application.DoEvents();
                }

                functionReturnValue = 0;
                return functionReturnValue;
            }
            catch {
                functionReturnValue = 1;
            }

            return functionReturnValue;
        }
    }
}
