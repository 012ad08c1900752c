// Stand-in for the CAD host's application and documents (Bricscad.ApplicationServices): open
// drawings, the current one, their events and the commands run in them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

namespace Bricscad.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentDestroyedEventArgs : EventArgs
    {
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);

    /// <summary>The open drawings; the host starts with one named Drawing1.</summary>
    public class DocumentCollection
    {
        private readonly List<Document> m_documents = new List<Document>();
        private Document m_current;

        internal DocumentCollection()
        {
            m_current = new Document("Drawing1");
            m_documents.Add(m_current);
        }

        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentBecameCurrent;
        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeDeactivated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;
        public event DocumentDestroyedEventHandler DocumentDestroyed;

        /// <summary>Setting it makes another open drawing current.</summary>
        public Document MdiActiveDocument
        {
            get
            {
                return m_current;
            }
            set
            {
                if (value != m_current)
                {
                    if (m_current != null)
                    {
                        DocumentToBeDeactivated?.Invoke(this, new DocumentCollectionEventArgs(m_current));
                    }
                    MakeCurrent(value);
                }
            }
        }

        internal Document Find(string name) =>
            m_documents.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Opens a new empty drawing and makes it current.</summary>
        public Document Add(string name)
        {
            if (m_current != null)
            {
                DocumentToBeDeactivated?.Invoke(this, new DocumentCollectionEventArgs(m_current));
            }
            var doc = new Document(name);
            m_documents.Add(doc);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            MakeCurrent(doc);
            return doc;
        }

        /// <summary>Closes the drawing; when it was current, the last other open one becomes current.</summary>
        internal void Close(Document doc)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            m_documents.Remove(doc);
            DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs());
            if (doc == m_current)
            {
                m_current = null;
                if (m_documents.Count > 0)
                {
                    MakeCurrent(m_documents[m_documents.Count - 1]);
                }
            }
        }

        private void MakeCurrent(Document doc)
        {
            m_current = doc;
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(doc));
        }
    }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Document
    {
        internal Document(string name)
        {
            Name = name;
            Database = new Database();
            Editor = new Editor(this);
        }

        public string Name { get; }
        public Database Database { get; }
        public Editor Editor { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;

        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;

        /// <summary>
        /// The lock is a no-op in this stub. In the host, changing a drawing from outside a
        /// command, for example from an event handler, requires holding this lock.
        /// </summary>
        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>Queues text as if typed, ahead of the input; a line of Escape characters cancels.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // The three flags are ignored. The text goes to an input queue that every document
            // shares, not to this document, and it is read before the next line of input.
            Editor.Queue(command);
        }

        /// <summary>Runs a command between CommandWillStart and CommandEnded, or CommandCancelled when it throws.</summary>
        internal void RunCommand(string name, Action body)
        {
            var args = new CommandEventArgs(name.ToUpperInvariant());
            CommandWillStart?.Invoke(this, args);
            try
            {
                body();
                CommandEnded?.Invoke(this, args);
            }
            catch (Exception e)
            {
                CommandCancelled?.Invoke(this, args);
                Editor.WriteMessage("\n" + ((e as TargetInvocationException)?.InnerException ?? e) + "\n");
            }
        }
    }
}
