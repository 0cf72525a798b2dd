/*
 * Two one-way WPF converters for Status values: one picks the background brush of an overview
 * cell, and the other picks the label text. Neither supports converting back.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace BrideBex.ImportManagerDashboard;

public class StatusToBrushConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        // Empty cells, whether null or a DataTable DBNull, get no background brush.
        if(value == null || value == DBNull.Value) {
            return null;
        }

        Status status;

        // Values stored as their underlying number, such as an int read from a DataTable, are
        // turned into the matching Status.
        if (value.GetType() != typeof(Status)) {
            status = (Status)Enum.ToObject(typeof(Status), value);
        }
        else {
            status = (Status)value;
        }

        switch (status) {
            case Status.ImportError:
            case Status.ConsumeError:
            case Status.HandoffError:
                return Brushes.LightCoral;

            case Status.AwaitingImport:
                return Brushes.LightGray;

            case Status.AwaitingConsume:
            case Status.AwaitingHandoff:
            case Status.QueuedForHandoff:
                return Brushes.Khaki;

            case Status.Complete:
                return Brushes.LightGreen;

            // A split cell: stops at 0.69 and 0.7 make an almost sharp edge. About 69% of the cell
            // along the 65.5-degree direction is green and the rest is grey.
            case Status.CompleteAndAwaitingImport:
                var gradientStops = new GradientStopCollection();
                gradientStops.Add(new GradientStop(Colors.LightGreen, 0.69));
                gradientStops.Add(new GradientStop(Colors.LightGray, 0.7));
                return new LinearGradientBrush(gradientStops, 65.5);
        }

        // Any value without a case, such as a number with no named Status member, falls through to
        // white.
        return Brushes.White;
    }

    /// <summary>
    /// Bindings that use this converter must be one-way.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        throw new NotSupportedException();
    }
}

public class StatusToString : IValueConverter {
    /// <summary>
    /// Matches only boxed Status values. A raw number, or CompleteAndAwaitingImport, falls through
    /// to "Unknown".
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        switch (value) {
            case Status.ImportError:
                return "Import Error";
            case Status.ConsumeError:
                return "Consume Error";
            case Status.HandoffError:
                return "Handoff Error";

            case Status.AwaitingImport:
                return "Awaiting Import";
            case Status.AwaitingConsume:
                return "Awaiting Consume";
            case Status.AwaitingHandoff:
                return "Awaiting Handoff Queue";
            case Status.QueuedForHandoff:
                return "Queued for Handoff";

            case Status.Complete:
                return "Complete";
        }

        return "Unknown";
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        throw new NotSupportedException();
    }
}
