/*
 * Assembles an outgoing MIME message from a plain-text body, an optional HTML body, inline images,
 * linked files and attachments, and sends it through the MailSender base. When HTML mode is on,
 * HTML loaded from a string, stream or template file is fed to an HtmlParser that calls back into
 * this class. The callbacks fill two parallel buffers: rewritten HTML whose local resource
 * references become cid: links, and a derived plain-text version. Send runs PerformAction, which
 * builds the message once (into a temporary file or memory), runs the transfer, then deletes the
 * temp file and clears the busy state. MimeResource and ImageResource hold each resource's name,
 * content id, type and optional data.
 */
namespace App.Exceptions {
    using System;
    using System.Text;

    internal class MimeMessageBuilder : MailSender, IHtmlHandler {
  /// <summary>
  /// Zero means idle. PerformAction sets it to the running action under syncRoot, and any Send that
  /// arrives while it is nonzero is rejected.
  /// </summary>
  private int currentAction = 0;
  /// <summary>
  /// When true, the encoded MIME body goes to a temporary file that is attached. When false, it is
  /// built in memory and appended to the message text.
  /// </summary>
  private bool useTempFile = true;
  private bool overrideFilenames = false;
  private bool parseHtml = false;
  /// <summary>
  /// Set by a PRE start tag and cleared by a PRE end tag; while set, whitespace is copied into the
  /// plain text verbatim instead of collapsed.
  /// </summary>
  private bool inPre = false;
  /// <summary>
  /// Lets PerformAction skip BuildMessage when the message is already built; the finally block of
  /// every send resets it, so the next send rebuilds.
  /// </summary>
  private bool messageBuilt = false;
  /// <summary>
  /// Taken from a BASE tag's HREF during parsing; later relative attribute values are combined with
  /// it, and if it contains "://" those values count as remote.
  /// </summary>
  private string baseUrl = "";
  /// <summary>
  /// Resources found while parsing (IMG SRC, BODY BACKGROUND images) and emitted as inline parts;
  /// linkedFiles gets LINK HREF and non-image backgrounds.
  /// </summary>
  private ObjectList images = new ObjectList();
  private ObjectList linkedFiles = new ObjectList();
  private ObjectList attachments = new ObjectList();
  protected internal FileReference TempFile = null;
  private TextBuffer plainText = null;
  private TextBuffer htmlText = null;
  /// <summary>
  /// Header text of the generated outer MIME entity, appended to the base headers by
  /// GetOtherHeaders and cleared by ResetState.
  /// </summary>
  private string mimeHeaders = "";
  private string currentDirectory = "";
  private string templateFilePath = "";
  private string htmlSource = "";
  private string tempFilePath = "";
  /// <summary>
  /// Transfer-encoding code applied to both text parts of the multipart/alternative body; read and
  /// written through the MessageTextEncoding setting.
  /// </summary>
  private int textEncoding = 1;
  /// <summary>
  /// Last chunk reported by HandleTransfer, returned as text by the TransferText query.
  /// </summary>
  private byte[] transferText = ClientContext.EmptyBytes;
  private string outerMimeType = "";
  private MessageStreamAdapter sourceStream = null;
  private HtmlParser htmlParser = null;
  private ClientEventSink eventSink = null;

  /// <summary>
  /// The owner is kept as the event sink only when it is a ClientEventSink; otherwise every
  /// forwarded event is dropped.
  /// </summary>
  public MimeMessageBuilder(object owner, object sync) : base(owner, sync) {
    if (owner is ClientEventSink) {
      eventSink = (ClientEventSink)owner;
    }
    plainText = new TextBuffer();
    htmlText = new TextBuffer();
    htmlParser = new HtmlParser(this, sync);
    htmlParser.Config("HTMLComments=true");
  }

  public override void Dispose(bool disposing) {
    if (htmlParser != null) {
      htmlParser.Dispose();
    }
    base.Dispose(disposing);
  }

  public override void SetEventSink(object owner) {
    if (owner is ClientEventSink) {
      eventSink = (ClientEventSink)owner;
    }
    base.SetEventSink(owner);
  }

  public override void Send() {
    PerformAction(1);
  }

  /// <summary>
  /// Action 0 only interrupts the running operation; it neither checks nor changes the busy state.
  /// </summary>
  public void CancelAction() {
    PerformAction(0);
  }

  public override string GetOtherHeaders() {
    return base.GetOtherHeaders() + mimeHeaders;
  }

  public string GetTempFilePath() {
    return tempFilePath;
  }

  public void SetTempFilePath(string path) {
    // A null path is stored as an empty string so later length checks never see null.
    tempFilePath = ByteSegments.EmptyIfNull(path);
  }

  public string GetOuterMimeType() {
    return outerMimeType;
  }

  public void SetOuterMimeType(string mimeType) {
    outerMimeType = mimeType;
  }

  public bool GetUseTempFile() {
    return useTempFile;
  }

  public void SetUseTempFile(bool value) {
    useTempFile = value;
  }

  /// <summary>
  /// BuildMessage and PerformAction consult this several times for one message, so an override must
  /// return the same answer throughout a build.
  /// </summary>
  protected internal virtual bool ShouldUseTempFile() {
    return useTempFile;
  }

  /// <summary>
  /// Picks one of three layouts. A lone plain-text body is sent as is. HTML with no extra parts
  /// becomes a multipart/alternative message. Anything with images, attachments or linked files
  /// becomes a multipart container whose part 0 is the text or alternative body. The encoded body
  /// goes to the temp file or to memory, and the message text becomes a short preamble.
  /// </summary>
  protected internal void BuildMessage() {
    MessageStreamAdapter output = null;
    try {
      if (ShouldUseTempFile()) {
        // Kept in TempFile so PerformAction can delete it after sending, even if the build fails
        // later.
        TempFile = FileReference.CreateInDirectory(tempFilePath);
        try {
          output = new PassthroughStream(new FileOpener(TempFile));
        } catch (System.IO.IOException) {
          throw new EngineException(306,"Error creating temporary file.");
        }
      } else {
        output = new MemoryOutputStream();
      }
      MimeEngine message = new MimeEngine(null, syncRoot);
      // Part 0 is always the body. For example, 2 images, 1 attachment and no linked files give 4
      // parts: images at 1 and 2, the attachment at 3.
      int partCount = 1 + images.Size() + attachments.Size() + linkedFiles.Size();
      // With no extra parts and no HTML, no MIME structure is built and the plain text is the
      // message body itself.
      if (partCount == 1 && htmlText.GetLength() == 0) {
        SetMessageText(plainText.GetText());
        SetOtherHeadersRaw(GetOtherHeaders());
      } else {
        message.Config("MaxParts=" + (partCount + 3));
        // The list is refilled with partCount empty parts so that the index-based SetPart calls
        // below address existing entries.
        message.GetParts().Clear();
        for (int i = 0; i < partCount; i++) {
          message.GetParts().Add(new MimePart());
        }
        // Part 0 of the alternative is the plain text and part 1 is the HTML, both converted to
        // bytes by the same codec.
        if (htmlText.GetLength() > 0) {
          MimeEngine alternative = new MimeEngine(null, syncRoot);
          alternative.GetParts().Add(new MimePart());
          alternative.GetParts().Add(new MimePart());
          alternative.SetCharset(GetCharset());
          alternative.SetContentType("multipart/alternative");
          alternative.SetPartData(0, codec.Encode(plainText.GetText()));
          alternative.SetPartContentType(0, "text/plain");
          alternative.SetPartEncoding(0, textEncoding);
          alternative.SetPartData(1, codec.Encode(htmlText.GetText()));
          alternative.SetPartEncoding(1, textEncoding);
          alternative.SetPartContentType(1, "text/html");
          string charset = codec.GetCharset();
          // The charset parameter is added only when the codec reports a charset.
          if (charset.Length > 0) {
            alternative.SetPartParameters(0, "charset=\"" + charset + "\"");
            alternative.SetPartParameters(1, "charset=\"" + charset + "\"");
          }
          // When other parts exist, the alternative is rendered to a string and nested as part 0
          // of the outer message, carrying its own headers. Otherwise it is the whole message and
          // is written straight to the output.
          if (partCount > 1) {
            alternative.EncodeToString();
            message.SetPartData(0, alternative.GetMessage());
            message.SetPartEncoding(0, 4);
            message.SetPartHeaders(0, alternative.GetHeaderText());
          } else {
            alternative.EncodeTo(output);
            mimeHeaders = alternative.GetHeaderText();
            // The real MIME body travels as the attached temp file or is appended from memory
            // after this preamble.
            SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n");
            if (ShouldUseTempFile()) {
              SetAttachedFile(TempFile.GetPath());
            }
          }
        } else if (partCount > 1) {
          if (codec.GetCharset().Length != 0) {
            message.SetPartEncoding(0, 0);
            message.SetPartParameters(0, "charset=\"" + codec.GetCharset() + "\"");
          } else {
            message.SetPartEncoding(0, 1);
          }
          message.SetPartContentType(0, "text/plain");
          message.SetPartData(0, plainText == null ? ClientContext.EmptyBytes : codec.Encode(plainText.GetText()));
        } else {
          SetMessageText(plainText.GetText());
        }
        if (partCount > 1) {
          // An explicit OuterMimeContentType wins. Otherwise any inline image makes the container
          // multipart/related, else multipart/mixed.
          if (outerMimeType.Length > 0) {
            message.SetContentType(outerMimeType);
          } else if (images.Size() > 0) {
            message.SetContentType("multipart/related");
          } else {
            message.SetContentType("multipart/mixed");
          }
          // Parts are filled in the same order partCount was summed: images, then attachments,
          // then linked files.
          int part = 1;
          for (int i = 0; i < images.Size(); i++) {
            string imagePath = GetImage(i).GetFileName();
            imagePath = ResolvePath(imagePath);
            byte[] imageData = GetImage(i).GetData();
            // In-memory image data takes precedence. Otherwise the file is resolved against
            // CurrentDirectory and must exist, or error 303 is raised.
            if (imageData != null && imageData.Length > 0) {
              message.SetPartData(part, ((ImageResource)images.ItemAt(i)).GetData());
              message.SetPartContentType(part, GetImage(i).GetMimeType());
            } else {
              EnsureFileExists(imagePath);
              message.SetPartFile(part, imagePath);
            }
            string contentId = GetImage(i).GetContentId();
            // The Content-ID header carries the id in angle brackets, while the rewritten HTML
            // refers to it as cid: followed by the bare id.
            message.SetPartContentId(part, "<" + contentId + ">");
            message.SetPartDisposition(part, "inline");
            part++;
          }
          for (int i = 0; i < GetAttachmentCount(); i++) {
            ObjectList parts = message.GetParts();
            AttachmentPart attachment = (AttachmentPart)attachments.ElementAt(i);
            // With OverrideFilename set, the attachment's file name is replaced by its name before
            // it is placed.
            if (overrideFilenames) {
              attachment.SetFileName(attachment.GetName());
            }
            // The attachment object itself takes the place of the empty placeholder part at this
            // index.
            parts.Replace(attachment, part);
            part++;
          }
          for (int i = 0; i < linkedFiles.Size(); i++) {
            string fileName = GetLinkedFileName(i);
            // Called with an in-range index, this returns the stored content id, generating one
            // only when it is null.
            string contentId = RegisterLinkedFile(i, fileName);
            fileName = ResolvePath(fileName);
            EnsureFileExists(fileName);
            message.SetPartFile(part, fileName);
            message.SetPartContentId(part, "<" + contentId + ">");
            message.SetPartEncoding(part, 2);
            string extension = "";
            // The extension runs from the last dot to the end, dot included. For example,
            // "style.css" gives ".css". The comparison is case-sensitive, so only a lowercase
            // ".css" gets text/css; others use the type stored on the resource.
            if (fileName.LastIndexOf(".") >= 0) {
              extension = ByteSegments.Slice(fileName, fileName.LastIndexOf("."));
            }
            if (extension.Equals(".css")) {
              message.SetPartEncoding(part, 1);
              message.SetPartContentType(part, "text/css");
            } else {
              message.SetPartEncoding(part, 2);
              message.SetPartContentType(part, GetLinkedFileType(i));
            }
            part++;
          }
          message.EncodeTo(output);
          mimeHeaders = message.GetHeaderText();
          SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n");
          if (ShouldUseTempFile()) {
            SetAttachedFile(TempFile.GetPath());
          }
        }
      }
      // In memory mode, the encoded bytes become a string with one character per byte through
      // Latin-1 and follow the preamble in the message text.
      if (!ShouldUseTempFile()) {
        SetMessageText(GetMessageText() + ByteSegments.Latin1String(((MemoryOutputStream)output).ToArray()));
      }
      // Set only after a complete build; an exception leaves it false. The finally block closes
      // the output and ignores close failures.
      messageBuilt = true;
    } finally {
      if (output != null) {
        try {
          output.Close();
        } catch (System.IO.IOException) {}
      }
    }
  }

  /// <summary>
  /// Only actions 0 (interrupt) and 1 (send) do anything. The busy check and the claim of
  /// currentAction happen together under syncRoot, so two concurrent sends cannot both pass.
  /// Cleanup always runs: messageBuilt is cleared, and a failed temp-file delete is reported
  /// through ReportError rather than thrown. The busy state is then released under the lock before
  /// any pending error is rethrown.
  /// </summary>
  private void PerformAction(int action) {
    if (action == 0) {
      Interrupt();
      return;
    }
    if (action != 1) {
      return;
    }
    lock (syncRoot) {
      if (currentAction != 0) {
        throw new EngineException(166,"Busy performing current action.");
      }
      base.ReleaseConnection();
      currentAction = action;
    }
    try {
      if (!messageBuilt) {
        BuildMessage();
      }
      RunAction(3);
    } finally {
      messageBuilt = false;
      if (TempFile != null) {
        try {
          TempFile.Delete();
        } catch (System.Exception) {
          ReportError(new EngineException(304,"Could not delete temporary file \"" + TempFile.GetFileName() + "\"."));
        }
        TempFile = null;
      }
      lock (syncRoot) {
        currentAction = 0;
        EndAction();
        ThrowPendingError();
      }
    }
  }

  /// <summary>
  /// Clears attachments and the generated MIME headers. Images and linked files stay, since they
  /// come from the loaded HTML.
  /// </summary>
  protected internal override void ResetState() {
    if (attachments != null) attachments.Clear();
    base.ResetState();
    mimeHeaders = "";
  }

  /// <summary>
  /// Each recognised name either answers a query with its current value or applies the given value
  /// and returns an empty string. Unrecognised names, and sets of the query-only names
  /// MessageHeadersString and TransferText, fall through to the base class.
  /// </summary>
  protected internal override string ReadSetting(CommandArgs setting) {
    int index;
    if (setting.NameIs("CurrentDirectory")) {
      if (setting.IsQuery()) {
        return GetCurrentDirectory();
      }
      SetCurrentDirectory(setting.GetValue());
    } else if (setting.NameIs("TempFilePath")) {
      if (setting.IsQuery()) {
        return GetTempFilePath();
      }
      SetTempFilePath(setting.GetValue());
    } else if (setting.NameIs("OuterMimeContentType")) {
      if (setting.IsQuery()) {
        return GetOuterMimeType();
      }
      SetOuterMimeType(setting.GetValue());
    } else if (setting.NameIs("OverrideFilename")) {
      if (setting.IsQuery()) {
        return "" + GetOverrideFilenames();
      }
      SetOverrideFilenames(setting.GetBool());
    } else if (setting.NameIs("AttachmentType")) {
      // The attachment index comes from the setting itself and is used directly with ElementAt.
      index = setting.GetIndex();
      if (setting.IsQuery()) {
        return ((AttachmentPart)attachments.ElementAt(index)).GetContentType();
      }
      ((AttachmentPart)attachments.ElementAt(index)).SetContentType(setting.GetValue());
    } else if (setting.NameIs("MessageTextEncoding")) {
      if (setting.IsQuery()) {
        return "" + textEncoding;
      }
      textEncoding = setting.GetInt();
    } else {
      if (setting.NameIs("MessageHeadersString") && setting.IsQuery()) {
        return base.GetHeaderText();
      }
      if (setting.NameIs("TransferText") && setting.IsQuery()) {
        return ByteSegments.Latin1String(transferText);
      }
      // HTMLComments queries and sets are both answered by the HTML parser.
      if (setting.NameIs("HTMLComments")) {
        return htmlParser.ReadSetting(setting);
      }
      if (setting.NameIs("UseTempFile")) {
        if (setting.IsQuery()) {
          return "" + GetUseTempFile();
        }
        SetUseTempFile(setting.GetBool());
      } else if (setting.NameIs("AttachmentEncoding")) {
        index = setting.GetIndex();
        if (setting.IsQuery()) {
          return "" + ((AttachmentPart)attachments.ElementAt(index)).GetEncodingCode();
        }
        ((AttachmentPart)attachments.ElementAt(index)).SetEncodingIndex(setting.GetInt());
      } else if (setting.NameIs("ImageData")) {
        index = setting.GetIndex();
        if (setting.IsQuery()) {
          return "" + GetImageDataText(index);
        }
        SetImageDataText(index, setting.GetRawValue());
      } else {
        return base.ReadSetting(setting);
      }
    }
    return "";
  }

  /// <summary>
  /// Reloads immediately. A non-empty HTML source string still takes precedence over this stream.
  /// </summary>
  public void SetSourceStream(MessageStreamAdapter stream) {
    sourceStream = stream;
    LoadHtml();
  }

  private void EnsureFileExists(string path) {
    if (!new FileReference(path).Exists()) throw new EngineException(303,"File '" + path + "' does not exist.");
  }

  public ObjectList GetAttachments() {
    return attachments;
  }

  public AttachmentPart GetAttachment(int index) {
    EnsureAttachment(index);
    return (AttachmentPart)attachments.ItemAt(index);
  }

  /// <summary>
  /// Throws error 202 for an index outside the current list size and fills a null slot with a new
  /// AttachmentPart, so callers always receive an object.
  /// </summary>
  internal void EnsureAttachment(int index) {
    if (index < 0 || index >= attachments.Size()) {
      throw new EngineException(202,"Invalid AttachmentIndex.");
    }
    if (attachments.ItemAt(index) == null) {
      attachments.Replace(new AttachmentPart(), index);
    }
  }

  public int GetAttachmentCount() {
    return attachments.Size();
  }

  /// <summary>
  /// Negative counts are ignored.
  /// </summary>
  private void SetAttachmentCount(int count) {
    if (count >= 0) {
      attachments.Resize(count);
    }
  }

  public bool GetOverrideFilenames() {
    return overrideFilenames;
  }

  public void SetOverrideFilenames(bool value) {
    overrideFilenames = value;
  }

  /// <summary>
  /// Grows the list by one, then GetAttachment fills the new last slot before its file path is set.
  /// </summary>
  public void AddAttachment(string fileName) {
    SetAttachmentCount(GetAttachmentCount() + 1);
    GetAttachment(GetAttachmentCount() - 1).SetFilePath(fileName);
  }

  private void ClearResources() {
    images.Clear();
    linkedFiles.Clear();
  }

  /// <summary>
  /// Rebuilds everything from scratch on each call: resources, both text buffers, PRE state, base
  /// URL and parser state. The source string or stream is read first and the template file is
  /// appended after it, in 4096-char chunks. In HTML mode the chunks go through the parser;
  /// otherwise they are copied raw into the HTML buffer and the plain text stays empty. Read
  /// failures become error 305.
  /// </summary>
  private void LoadHtml() {
    ClearResources();
    plainText.SetLength(0);
    htmlText.SetLength(0);
    inPre = false;
    baseUrl = "";
    htmlParser.Reset();
    htmlParser.SetCharset(GetCharset());
    System.IO.TextReader reader;
    int count;
    char[] buffer = new char[4096];
    try {
      if (htmlSource.Length > 0 || sourceStream != null) {
        if (htmlSource.Length > 0) {
          reader = new System.IO.StringReader(htmlSource);
        } else {
          reader = new System.IO.StreamReader(sourceStream);
        }
        while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
          if (parseHtml) {
            htmlParser.Parse(buffer, 0, count);
          } else {
            htmlText.AppendChars(buffer, 0, count);
          }
        }
      }
      if (templateFilePath.Length > 0) {
        MessageStreamAdapter templateStream = null;
        try {
          templateStream = new PassthroughStream(new FileBackedStream(templateFilePath));
          reader = new System.IO.StreamReader(templateStream);
          while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
            if (parseHtml) {
              htmlParser.Parse(buffer, 0, count);
            } else {
              htmlText.AppendChars(buffer, 0, count);
            }
          }
        } finally {
          try {
            if (templateStream != null) templateStream.Close();
          } catch (System.Exception) {}
        }
      }
    } catch (System.IO.IOException) {
      throw new EngineException(305,"Cannot read file.");
    }
    // Flushes input the parser still holds, so trailing content reaches the callbacks.
    htmlParser.Flush(false);
  }

  public ImageResource GetImage(int index) {
    EnsureImage(index);
    return (ImageResource)images.ItemAt(index);
  }

  /// <summary>
  /// Same rule as EnsureAttachment: error 202 outside the range, and a null slot is filled lazily.
  /// </summary>
  internal void EnsureImage(int index) {
    if (index < 0 || index >= images.Size()) {
      throw new EngineException(202,"Inavlid ImageIndex.");
    }
    if (images.ItemAt(index) == null) {
      images.Replace(new ImageResource(), index);
    }
  }

  public ObjectList GetImages() {
    return images;
  }

  public string GetHtmlText() {
    return htmlText.GetText();
  }

  public void SetHtmlSource(string html) {
    htmlSource = html;
    LoadHtml();
  }

  public string GetCurrentDirectory() {
    return currentDirectory;
  }

  /// <summary>
  /// An empty directory is stored as ".", so relative resource paths resolve against the working
  /// directory.
  /// </summary>
  public void SetCurrentDirectory(string directory) {
    if (directory.Equals("")) {
      directory = ".";
    }
    currentDirectory = directory;
  }

  /// <summary>
  /// Rooted paths are returned unchanged; relative ones are combined with CurrentDirectory.
  /// </summary>
  private string ResolvePath(string path) {
    if (System.IO.Path.IsPathRooted(path)) {
      return path;
    } else return new FileReference(currentDirectory, path).GetPath();
  }

  public string GetTemplateFilePath() {
    return templateFilePath;
  }

  /// <summary>
  /// LoadHtml runs before CurrentDirectory changes, but resource paths are resolved only at build
  /// time, so they use the template's directory. The directory is everything up to and including
  /// the last separator; a path without one gives an empty string, which SetCurrentDirectory turns
  /// into ".".
  /// </summary>
  public void SetTemplateFilePath(string path) {
    templateFilePath = ByteSegments.EmptyIfNull(path);
    LoadHtml();
    if (templateFilePath.Length > 0) {
      SetCurrentDirectory(ByteSegments.Slice(templateFilePath, 0, templateFilePath.LastIndexOf(FileReference.GetDirectorySeparator()) + 1));
    }
  }

  /// <summary>
  /// Letters and digits are kept. Every other character goes through TextBuffer's int overload of
  /// Append, so punctuation never appears literally in the id.
  /// </summary>
  private string MakeContentId(string name) {
    TextBuffer id = new TextBuffer();
    for (int i = 0; i < name.Length; i++) {
      char c = name[i];
      if (char.IsLetterOrDigit(c)) {
        id.Append(c);
      } else {
        id.Append((int)c);
      }
    }
    return id.GetText();
  }

  /// <summary>
  /// Linear, case-sensitive exact match on the resource name; returns -1 when nothing matches.
  /// </summary>
  private int FindResource(string name, ObjectList list) {
    for (int i = 0; i < list.Size(); i++) {
      if (((MimeResource)list.ItemAt(i)).GetName().Equals(name)) return i;
    }
    return -1;
  }

  /// <summary>
  /// The name is decoded first, and an index of -1 or one past the end falls back to a name lookup.
  /// Repeated references to the same file therefore share one entry and one content id. A new entry
  /// is an ImageResource whose type comes from a case-insensitive extension check: .gif gives
  /// image/gif, .jpg or .jpeg gives image/jpeg, anything else gives application/binary. This
  /// applies to linked files too.
  /// </summary>
  private string RegisterResource(int index, ObjectList list, string name) {
    name = ByteSegments.DecodeText(3, name);
    string extension;
    string contentId;
    if (index == -1 || index >= list.Size()) {
      index = FindResource(name, list);
    }
    if (index == -1) {
      extension = name.LastIndexOf(".") >= 0 ? ByteSegments.Slice(name, name.LastIndexOf(".")) : "";
      if (ByteSegments.EqualsIgnoreCase(extension, ".GIF")) {
        list.Add(new ImageResource(name, MakeContentId(name), "image/gif"));
      } else if (ByteSegments.EqualsIgnoreCase(extension, ".JPG") || ByteSegments.EqualsIgnoreCase(extension, ".JPEG")) {
        list.Add(new ImageResource(name, MakeContentId(name), "image/jpeg"));
      } else {
        list.Add(new ImageResource(name, MakeContentId(name), "application/binary"));
      }
      index = list.Size() - 1;
    }
    contentId = ((ImageResource)list.ItemAt(index)).GetContentId();
    // An entry whose content id was cleared to null gets a fresh one derived from the name.
    if (contentId == null) ((ImageResource)list.ItemAt(index)).SetContentId(contentId = MakeContentId(name));
    return contentId;
  }

  private string RegisterImage(int index, string name) {
    return RegisterResource(index, images, name);
  }

  private string RegisterLinkedFile(int index, string name) {
    return RegisterResource(index, linkedFiles, name);
  }

  private string GetLinkedFileName(int index) {
    return ((MimeResource)linkedFiles.ItemAt(index)).GetName();
  }

  private string GetLinkedFileType(int index) {
    return ((MimeResource)linkedFiles.ItemAt(index)).GetContentType();
  }

  public string GetPlainText() {
    return plainText.GetText();
  }

  public void SetPlainText(string text) {
    plainText.SetLength(0);
    if (text != null) plainText.Append(text);
  }

  public bool IsHtmlMode() {
    return parseHtml;
  }

  public void SetHtmlMode(bool value) {
    parseHtml = value;
  }

  /// <summary>
  /// An empty side returns the other. A URL whose second character is ':' (such as a drive path) is
  /// returned unchanged. A leading separator cuts the base after its first separator: base
  /// "root/sub/" with "/a.gif" gives "root/a.gif". Otherwise a separator is added if needed: base
  /// "images" with "a.gif" gives "images/a.gif".
  /// </summary>
  private static string CombineUrl(string baseUrl, string url) {
    if (ByteSegments.IsEmpty(baseUrl)) return url;
    if (ByteSegments.IsEmpty(url)) return baseUrl;
    if (url.Length > 1 && url[1] == ':') {
      return url;
    }
    if (url.StartsWith("/") || url.StartsWith("\\")) {
      int slash = baseUrl.IndexOf("/");
      if (slash < 0) slash = baseUrl.IndexOf("\\");
      if (slash >= 0) baseUrl = ByteSegments.Slice(baseUrl, 0, slash + 1);
      url = ByteSegments.Slice(url, 1);
    }
    if (!baseUrl.EndsWith("/") && !baseUrl.EndsWith("\\")) baseUrl += "/";
    return baseUrl + url;
  }

  /// <summary>
  /// These overrides only forward to the ClientEventSink captured from the owner and do nothing
  /// when there is none.
  /// </summary>
  public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string detail) {
    if (eventSink != null) eventSink.FireConnectionStatus(connectionEvent, statusCode, description);
  }

  public override void LogTrail(int direction, string message) {
    if (eventSink != null) eventSink.FirePITrail(direction, message);
  }

  public override void OnStartTransfer(int direction) {
    if (eventSink != null) eventSink.FireStartTransfer(direction);
  }

  /// <summary>
  /// The chunk is stored even without a sink. The percentage comes from the progress tracker for
  /// the same direction.
  /// </summary>
  public override void HandleTransfer(int direction, long bytesTransferred, byte[] text) {
    transferText = text;
    if (eventSink != null) eventSink.FireTransfer(direction, bytesTransferred, transferProgress[direction].Percent(bytesTransferred));
  }

  public override void OnEndTransfer(int direction) {
    if (eventSink != null) eventSink.FireEndTransfer(direction);
  }

  public override void FireError(int errorCode, string description) {
    if (eventSink != null) eventSink.FireError(errorCode, description);
  }

  /// <summary>
  /// Text is decoded with the message charset. The HTML buffer keeps whitespace verbatim. Outside
  /// PRE the plain text collapses each whitespace run to one space, seeded from the last plain-text
  /// character, so "a  \n b" gives "a b". The marker characters from MapEntity become literal
  /// characters in the plain text and entities again in the HTML. A non-breaking space counts as
  /// whitespace, so spaces after it are dropped from the plain text.
  /// </summary>
  public void AppendEncodedText(byte[] data) {
    bool lastWasSpace = false;
    if (plainText.GetLength() > 0) {
      char last = plainText.CharAt(plainText.GetLength() - 1);
      if (last == ' ' || last == '\n') {
        lastWasSpace = true;
      }
    }
    string text = ByteSegments.Decode(data, GetCharset());
    for (int i = 0; i < text.Length; i++) {
      char c = text[i];
      switch (c) {
        case '\t':
        case '\n':
        case '\r':
        case ' ':
          htmlText.Append(c);
          if (inPre) {
            plainText.Append(c);
          } else {
            if (lastWasSpace) {
              break;
            }
            plainText.Append(' ');
          }
          lastWasSpace = true;
          break;
        case '\u0001':
          plainText.Append('<');
          lastWasSpace = false;
          htmlText.Append("&lt;");
          break;
        case '\u0002':
          plainText.Append('>');
          lastWasSpace = false;
          htmlText.Append("&gt;");
          break;
        case '\u0003':
          plainText.Append('&');
          lastWasSpace = false;
          htmlText.Append("&amp;");
          break;
        case '\u0004':
          plainText.Append(' ');
          lastWasSpace = true;
          htmlText.Append("&nbsp;");
          break;
        case '\u0005':
          plainText.Append('"');
          lastWasSpace = false;
          htmlText.Append("&quot;");
          break;
        default:
          plainText.Append(c);
          lastWasSpace = false;
          htmlText.Append(c);
          break;
      }
    }
  }

  /// <summary>
  /// Content of ignored elements is written to neither buffer.
  /// </summary>
  public void OnIgnoredStart(string tagName, string content) {}

  public void OnIgnoredEnd(string tagName) {}

  /// <summary>
  /// The text goes only to the HTML buffer; the plain text just gets a separating space when it
  /// does not already end in a space or newline.
  /// </summary>
  public void AppendText(string text) {
    if (plainText.GetLength() > 0) {
      char last = plainText.CharAt(plainText.GetLength() - 1);
      if (last != ' ' && last != '\n') plainText.Append(' ');
    }
    htmlText.Append(text);
  }

  /// <summary>
  /// Only lt, gt, amp, nbsp and quot are mapped, each to a distinct control-character marker. Other
  /// entities leave result untouched. The markers let text and attribute callbacks tell escaped
  /// characters from literal ones and re-escape them in the HTML output.
  /// </summary>
  public void MapEntity(string entity, string[] result) {
    if (ByteSegments.EqualsIgnoreCase(entity, "lt")) {
      result[0] = "" + '\u0001';
    } else if (ByteSegments.EqualsIgnoreCase(entity, "gt")) {
      result[0] = "" + '\u0002';
    } else if (ByteSegments.EqualsIgnoreCase(entity, "amp")) {
      result[0] = "" + '\u0003';
    } else if (ByteSegments.EqualsIgnoreCase(entity, "nbsp")) {
      result[0] = "" + '\u0004';
    } else if (ByteSegments.EqualsIgnoreCase(entity, "quot")) {
      result[0] = "" + '\u0005';
    }
  }

  /// <summary>
  /// Re-emits the tag into the HTML buffer, rewriting local resource references to cid: links and
  /// recording the resources, then adds line breaks or indentation to the plain text for layout
  /// tags.
  /// </summary>
  public void AppendStartTag(string prefix, string namespaceUri, string tagName, bool isEmpty) {
    htmlText.Append("<").Append(tagName);
    bool isImage = ByteSegments.EqualsIgnoreCase(tagName, "IMG");
    bool isLink = ByteSegments.EqualsIgnoreCase(tagName, "LINK");
    bool isBody = ByteSegments.EqualsIgnoreCase(tagName, "BODY");
    bool isBase = ByteSegments.EqualsIgnoreCase(tagName, "BASE");
    if (ByteSegments.EqualsIgnoreCase(tagName, "PRE")) inPre = true;
    for (int i = 0; i < htmlParser.Attributes.Size(); i++) {
      HtmlAttribute attribute = (HtmlAttribute)htmlParser.Attributes.ItemAt(i);
      string name = attribute.GetName();
      string value = attribute.GetValue();
      if (value.ToLower().StartsWith("file:///")) {
        value = ByteSegments.Slice(value, 8);
      }
      htmlText.Append(" " + name);
      // Attributes with an empty value are written as bare names with no "=".
      if (value.Length <= 0) {
        continue;
      }
      // A value counts as remote if it contains "://". A relative, non-data value also counts as
      // remote when the current base URL contains "://".
      bool isRemote = value.IndexOf("://") >= 0;
      if (!isRemote && !ByteSegments.IsEmpty(baseUrl) && !value.StartsWith("data:")) isRemote = baseUrl.IndexOf("://") >= 0;
      // Double quotes are used unless the value itself contains one.
      char quote = value.IndexOf("\"") >= 0 ? '\'' : '"';
      htmlText.Append("=" + quote);
      // Local IMG sources become cid: references to registered images; data: URIs stay inline.
      if (isImage && !isRemote && ByteSegments.EqualsIgnoreCase(name, "SRC")) {
        if (value.StartsWith("data:")) {
          htmlText.Append(value);
        } else {
          htmlText.Append("cid:" + RegisterImage(-1, CombineUrl(baseUrl, value)));
        }
      } else if (isLink && !isRemote && ByteSegments.EqualsIgnoreCase(name, "HREF") && value[0] != '/') {
        htmlText.Append("cid:" + RegisterLinkedFile(-1, CombineUrl(baseUrl, value)));
      } else if (isBody && !isRemote && ByteSegments.EqualsIgnoreCase(name, "BACKGROUND")) {
        if (IsImageFile(value)) {
          htmlText.Append("cid:" + RegisterImage(-1, CombineUrl(baseUrl, value)));
        } else {
          htmlText.Append("cid:" + RegisterLinkedFile(-1, CombineUrl(baseUrl, value)));
        }
      } else if (isBase && ByteSegments.EqualsIgnoreCase(name, "HREF")) {
        baseUrl = value;
        htmlText.Append(value);
      } else {
        char[] chars = value.ToCharArray();
        for (int j = 0; j < chars.Length; j++) {
          switch (chars[j]) {
            case '\u0001':
              htmlText.Append("&lt;");
              break;
            case '\u0002':
              htmlText.Append("&gt;");
              break;
            case '\u0003':
              htmlText.Append("&amp;");
              break;
            case '\u0004':
              htmlText.Append("&nbsp;");
              break;
            case '\u0005':
              htmlText.Append("&quot;");
              break;
            default:
              htmlText.Append(chars[j]);
              break;
          }
        }
      }
      htmlText.Append(quote);
    }
    htmlText.Append(">");
    // P adds a blank line, the block tags add one line break, and table cells and list items are
    // indented by two spaces. LI, DT and DD get both a break and the indent.
    if (ByteSegments.EqualsIgnoreCase(tagName, "P")) {
      plainText.Append("\r\n\r\n");
    } else if (ByteSegments.EqualsIgnoreCase(tagName, "BR") || ByteSegments.EqualsIgnoreCase(tagName, "LI") || ByteSegments.EqualsIgnoreCase(tagName, "DT") || ByteSegments.EqualsIgnoreCase(tagName, "DD") || ByteSegments.EqualsIgnoreCase(tagName, "UL") || ByteSegments.EqualsIgnoreCase(tagName, "H1") || ByteSegments.EqualsIgnoreCase(tagName, "H2") || ByteSegments.EqualsIgnoreCase(tagName, "H3") || ByteSegments.EqualsIgnoreCase(tagName, "H4") || ByteSegments.EqualsIgnoreCase(tagName, "H5") || ByteSegments.EqualsIgnoreCase(tagName, "H6") || ByteSegments.EqualsIgnoreCase(tagName, "H7") || ByteSegments.EqualsIgnoreCase(tagName, "H8") || ByteSegments.EqualsIgnoreCase(tagName, "H9") || ByteSegments.EqualsIgnoreCase(tagName, "DIV") || ByteSegments.EqualsIgnoreCase(tagName, "OL") || ByteSegments.EqualsIgnoreCase(tagName, "TR")) {
      plainText.Append("\r\n");
    }
    if (ByteSegments.EqualsIgnoreCase(tagName, "TD") || ByteSegments.EqualsIgnoreCase(tagName, "TH") || ByteSegments.EqualsIgnoreCase(tagName, "LI") || ByteSegments.EqualsIgnoreCase(tagName, "DT") || ByteSegments.EqualsIgnoreCase(tagName, "DD")) {
      plainText.Append("  ");
    }
  }

  public void AppendEndTag(string prefix, string namespaceUri, string tagName, bool isEmpty) {
    if (ByteSegments.EqualsIgnoreCase(tagName, "PRE")) {
      inPre = false;
    }
    // The start tag was already closed with a plain ">", so an empty element gets no separate
    // closing tag.
    if (!isEmpty) {
      htmlText.Append("</" + tagName + ">");
    }
  }

  public void AppendProcessingInstruction(string text) {
    htmlText.Append("<?" + text + ">");
  }

  public void AppendComment(string text) {
    htmlText.Append("<!--" + text + "-->");
  }

  /// <summary>
  /// "if..." and "endif" conditions are written as &lt;![condition]&gt;; any other condition keeps
  /// its content as &lt;![ condition [content]]&gt;.
  /// </summary>
  public void AppendConditionalComment(string condition, string content) {
    if (condition.ToLower().StartsWith("if") || ByteSegments.EqualsIgnoreCase(condition, "endif")) {
      htmlText.Append("<![" + condition + "]>");
    } else {
      htmlText.Append("<![ " + condition + " [" + content + "]]>");
    }
  }

  public void AppendDeclaration(string text) {
    htmlText.Append("<!" + text + ">");
  }

  /// <summary>
  /// Image bytes are exposed as text through ByteSegments' code-8 encoding, and SetImageDataText
  /// reverses the same code.
  /// </summary>
  private string GetImageDataText(int index) {
    ImageResource image = GetImage(index);
    return ByteSegments.Decode(ByteSegments.EncodeBytes(8, image.GetData()), null);
  }

  private void SetImageDataText(int index, string text) {
    ImageResource image = GetImage(index);
    image.SetData(ByteSegments.DecodeBytes(8, ByteSegments.Encode(text, null)));
  }

  /// <summary>
  /// Case-insensitive and trimmed; it accepts .bmp and .png as well, though RegisterResource gives
  /// those extensions application/binary.
  /// </summary>
  private bool IsImageFile(string path) {
    path = path.ToLower().Trim();
    return path.EndsWith(".jpg") || path.EndsWith(".bmp") || path.EndsWith(".png") || path.EndsWith(".gif") || path.EndsWith(".jpeg");
  }
    }

    /// <summary>
    /// Holds the name, content id and content type of an embedded or linked resource. Clone is a
    /// shallow MemberwiseClone.
    /// </summary>
    internal class MimeResource : SettingsBase {
  protected internal string Name;
  protected internal string ContentId;
  protected internal string ContentType;

  public MimeResource() : this("","","") {}

  public MimeResource(string name, string contentId, string contentType) {
    Name = name;
    ContentId = contentId;
    ContentType = contentType;
  }

  public string GetName() {
    return Name;
  }

  public string GetContentId() {
    return ContentId;
  }

  public string GetContentType() {
    return ContentType;
  }

  public void SetName(string name) {
    Name = name;
  }

  public void SetContentId(string contentId) {
    ContentId = contentId;
  }

  public void SetContentType(string contentType) {
    ContentType = contentType;
  }

  public override object Clone() {
    return MemberwiseClone();
  }
    }
    
    /// <summary>
    /// Adds optional in-memory data to a resource, with file name and MIME type as aliases for name
    /// and content type. SetData stores the array through ByteSegments.CopyOf, and the shallow
    /// Clone shares the Data reference with the clone.
    /// </summary>
    internal sealed class ImageResource : MimeResource {
  protected internal byte[] Data;

  public ImageResource() : this("","","") {}

  public ImageResource(string fileName) : this(fileName,"","") {}

  public ImageResource(string fileName, string contentId, string mimeType) : base(fileName, contentId, mimeType) {
    
  }

  public string GetFileName() {
    return GetName();
  }

  public void SetFileName(string fileName) {
    SetName(fileName);
  }

  public string GetMimeType() {
    return GetContentType();
  }

  public void SetMimeType(string mimeType) {
    SetContentType(mimeType);
  }

  public byte[] GetData() {
    return Data;
  }

  public void SetData(byte[] data) {
    Data = ByteSegments.CopyOf(data);
  }

  public override object Clone() {
    return MemberwiseClone();
  }
    }
}
