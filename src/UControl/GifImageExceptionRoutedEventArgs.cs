/*
 * Routed event arguments carrying an Exception in ErrorException, which stays null until a caller
 * assigns it.
 */
using System;
using System.Windows;

namespace VStart.UControl
{
    public class GifImageExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException;

        public GifImageExceptionRoutedEventArgs(RoutedEvent routedEvent, object obj)
            : base(routedEvent, obj)
        { }
    }
}
