/*
 * Thrown when a data operation on an entity fails (e.g. an insert returns no id).
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Exceptions;

public class EntityOperationException(string message) : Exception(message);
