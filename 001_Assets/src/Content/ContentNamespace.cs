// The namespace the content classes import (using Content;). They are global; it holds no type.
namespace Content
{
}
