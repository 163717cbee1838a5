SITE = src/FilesExplorer
BIN = $(SITE)/bin
PORT ?= 8080
REFS = -r:System.Web -r:System.Data -r:System.Drawing -r:System.Configuration

all: $(BIN)/RalroZo.FilesWebPages.dll

$(BIN)/RalroZo.FilesWebPages.dll: $(shell find src -name '*.cs')
	mkdir -p $(BIN)
	mcs -target:library -nowarn:436 -out:$@ $(REFS) $^

run: all
	./serve.sh $(SITE) $(PORT)

test: all
	dotnet test tests

clean:
	rm -rf $(BIN)

.PHONY: all run test clean
