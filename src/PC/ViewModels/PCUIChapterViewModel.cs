/*
 * View model that exposes a story chapter's number, header, objective and body as bindable
 * strings. Each string is translated on every read from a key in the chapter asset's data.
 */
using PC.Extensions;
using PC.StoryChapters;
using VM.MVVM;

namespace PC.ViewModels
{
	public class PCUIChapterViewModel : MVVMGenericDefaultViewModel < PCStoryChapterInstance >
	{
		[MVVMBiding] public string ChapterNumberString => this.Model.StoryChapter.Asset.Data.NumberKey.GetTranslationFromId( );
		[MVVMBiding] public string ChapterHeaderString => this.Model.StoryChapter.Asset.Data.HeaderKey.GetTranslationFromId( );
		[MVVMBiding] public string ChapterObjectiveString => this.Model.StoryChapter.Asset.Data.ObjectiveKey.GetTranslationFromId( );
		[MVVMBiding] public string ChapterBodyString => this.Model.StoryChapter.Asset.Data.BodyKey.GetTranslationFromId( );
	}
}
