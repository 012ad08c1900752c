/*
 * Hooks the save command: when it starts, the solar project is saved through
 * Commands.EGSaveProjectApp, and the other events are ignored.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using EGSolar;
using EGSolarUI;
using ERXBase;
using Teigha.DatabaseServices;
using Application = Bricscad.ApplicationServices.Application;
using EGBase;

namespace TorreMex
{
    public class EGCmdHandler_SAVE : EGCmdHandler
    {
        public EGCmdHandler_SAVE(EGSolarDocument doc) : base(doc)
        {

        }

        /// <summary>
        /// Saving here does not depend on whether the save then ends or is cancelled.
        /// </summary>
        public override void CommandWillStart()
        {
            Commands.EGSaveProjectApp();
        }

        public override void CommandEnded()
        {

        }

        public override void CommandCancelled()
        {

        }

        public override void Database_ObjectErased(string Name, ObjectErasedEventArgs e)
        {
        }
    }
}
