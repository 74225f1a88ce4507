/*
 * One FAQ entry with a plain-text question and a rich-text answer. Its Id gets a fresh Guid
 * whenever an instance is created and is marked as not editable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.Faqs.XhtmlStringFaqs
{
    public class XhtmlStringFaq : IFaq
    {
        /// <summary>
        /// The question
        /// </summary>
        public string Question { get; set; }

        /// <summary>
        /// The answer
        /// </summary>
        public XhtmlString Answer { get; set; }

        /// <summary>
        /// The identifier
        /// </summary>
        [Editable(false)]
        public Guid Id { get; set; } = Guid.NewGuid();
    }
}
